/*
 * Wraps a calendar for display, building its label from the name plus translated default and
 * read-only suffixes.
 */
using System;
using DBWrapper.Interfaces;
using Addin.Common;
using SqliteProcessing.DbObjects;
using Shared.Extensions;

namespace Addin.Common.ViewModels
{
	public class CalendarViewModel<T> where T : ICalendar
	{
		public T Calendar { get; set; }

		public string DisplayName
		{
			get
			{
				// The default suffix is skipped when the name already ends with it, so the label
				// never shows it twice. A read-only calendar then gets the lower-cased read-only
				// text in parentheses after that.
				var displayName = Calendar.Name;
				if (IsDefault)
				{
					// Just add it if it hasn't already been added.
					if (!Calendar.Name.EndsWith(" (" + "default".Translate() + ")"))
					{
						displayName += " (" + "default".Translate() + ")";
					}
				}
				if (Calendar.IsReadOnly)
				{
					var placeHolderName = "read-only".Translate().ToLower();
					return String.Format("{0} ({1})", displayName, placeHolderName);
				}

				return displayName;
			}
		}

		public bool IsDefault { get; set; }

		public string FontWeight { get; set; }

		public CalendarViewModel(T calendar)
		{
			Calendar = calendar;
			IsDefault = false;
			FontWeight = calendar.FontWeight;
		}
	}
}
