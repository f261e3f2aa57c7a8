/*
 * Reflection helpers that read custom attributes off enum members: descriptive text, mso tags,
 * seconds, days, language URIs and direction strings. The file also maps one sync-source enum onto
 * another. Each lookup inspects only members that carry the wanted attribute, and each method
 * picks its own fallback when none is found. The attribute classes hold one public field, set by
 * their constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Shared.Constants
{
	public class EnumUtlity
	{
		/// <summary>
		/// GetFields() also returns the enum's public instance field value__, which has no
		/// Description and is skipped. The int cast requires an int-based enum, and two described
		/// members sharing one value make Add throw on the duplicate key.
		/// </summary>
		public static Dictionary<int, string> GetAllTexts(Type type) // use it only for enums
		{
			Dictionary<int, string> result = new Dictionary<int, string>();

			// look for the description attribute for each enum val
			foreach (FieldInfo fi in type.GetFields())
			{
				if (Attribute.GetCustomAttribute(fi, typeof(Description)) is Description attr)
				{
					result.Add((int)fi.GetValue(null), attr.Text);
				}
			}

			return result;
		}

		public static List<string> GetAllMsoTags(Type type)
		{
			List<string> result = new List<string>();

			// look for the msoTag attribute for each enum val
			foreach (FieldInfo fi in type.GetFields())
			{
				if (Attribute.GetCustomAttribute(fi, typeof(msoTag)) is msoTag attr)
				{
					result.Add(attr.Text);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the first member whose msoTag text equals the argument exactly (case-sensitive);
		/// with no match it returns default(T), which for an enum is the value 0.
		/// </summary>
		public static T GetEnumValueByMsoTag<T>(string msoTag)
		{
			T result = default;
			// look for the msoTag attribute for each enum val
			foreach (FieldInfo fi in typeof(T).GetFields())
			{
				if (Attribute.GetCustomAttribute(fi, typeof(msoTag)) is msoTag attr)
				{
					if (attr.Text == msoTag)
					{
						return (T)fi.GetValue(null);
					}
				}
			}

			return result;
		}

		public static Dictionary<int, string> GetAllTexts<T>() // use it only for enums
		{
			return GetAllTexts(typeof(T));
		}
	}

	public class Description : Attribute
	{
		public string Text;

		public Description(string text) { Text = text; }
	}

	public class LanguageURI : Attribute
	{
		public string Text;

		public LanguageURI(string text) { Text = text; }
	}

	public class DirectionString : Attribute
	{
		public string Text;

		public DirectionString(string text) { Text = text; }
	}

	public class TimeValue : Attribute
	{
		public int Seconds;

		public TimeValue(int seconds) { Seconds = seconds; }
	}

	public class msoTag : Attribute
	{
		public string Text;

		public msoTag(string text) { Text = text; }
	}

	public class DaysValue : Attribute
	{
		public int Days;

		public DaysValue(int days) { Days = days; }
	}

	public static class EnumExtensions
	{
		/// <summary>
		/// The member is looked up by name, so a value with no named member, such as a cast
		/// integer, falls to the default. The fallback recurses into EveryHour, so EveryHour must
		/// carry a TimeValue or the recursion never ends.
		/// </summary>
		public static int GetTimeValue(this EnumSchedulePeriod enumValue)
		{
			MemberInfo member = typeof(EnumSchedulePeriod).GetMember(enumValue.ToString()).FirstOrDefault();
			if (member != null)
			{
				if (Attribute.GetCustomAttribute(member, typeof(TimeValue)) is TimeValue attribute)
				{
					return attribute.Seconds;
				}
			}

			// default value if nothing found
			return EnumSchedulePeriod.EveryHour.GetTimeValue();
		}

		/// <summary>
		/// The -1 fallback makes the filter dates in SyncSettings call AddDays(0), giving the start
		/// date itself.
		/// </summary>
		public static int GetDaysValue(this EventFreshness enumValue)
		{
			MemberInfo member = typeof(EventFreshness).GetMember(enumValue.ToString()).FirstOrDefault();
			if (member != null)
			{
				if (Attribute.GetCustomAttribute(member, typeof(DaysValue)) is DaysValue attribute)
				{
					return attribute.Days;
				}
			}

			// default value if nothing found
			return -1;
		}

		public static string GetLanguageURI(this UILanguage enumValue)
		{
			MemberInfo member = typeof(UILanguage).GetMember(enumValue.ToString()).FirstOrDefault();
			if (member != null)
			{
				if (Attribute.GetCustomAttribute(member, typeof(LanguageURI)) is LanguageURI attribute)
				{
					return attribute.Text;
				}
			}

			// default value if nothing found
			return string.Empty;
		}

		public static string GetDirectionString(this CalendarSyncSource enumValue)
		{
			MemberInfo member = typeof(CalendarSyncSource).GetMember(enumValue.ToString()).FirstOrDefault();
			if (member != null)
			{
				if (Attribute.GetCustomAttribute(member, typeof(DirectionString)) is DirectionString attribute)
				{
					return attribute.Text;
				}
			}

			// default value if nothing found
			return "-";
		}

		public static string GetDirectionString(this EnumContactsSourceTypes enumValue)
		{
			MemberInfo member = typeof(EnumContactsSourceTypes).GetMember(enumValue.ToString()).FirstOrDefault();
			if (member != null)
			{
				if (Attribute.GetCustomAttribute(member, typeof(DirectionString)) is DirectionString attribute)
				{
					return attribute.Text;
				}
			}

			// default value if nothing found
			return "-";
		}

		/// <summary>
		/// Shifts by one: for example, a source valued 3 becomes contacts type 2, and any source
		/// valued above 3 maps to BothGmailAndOutlook. Sources valued 0 or lower give -1 or lower
		/// unchanged.
		/// </summary>
		public static EnumContactsSourceTypes ToContactsSourceType(this CalendarSyncSource value)
		{
			int enumIndex = (int)value - 1;

			return enumIndex <= 2 ? (EnumContactsSourceTypes)enumIndex : EnumContactsSourceTypes.BothGmailAndOutlook;
		}
	}
}
