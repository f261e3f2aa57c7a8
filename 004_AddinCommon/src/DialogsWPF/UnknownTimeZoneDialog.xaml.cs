/*
 * Asks the user to map a time zone name that could not be identified onto one of the system time
 * zones. The combo lists every system zone by base UTC offset and preselects the local one. Each
 * selection previews the clock time in that zone. OK passes the original name and the chosen zone
 * to the callback and returns true; Cancel returns false.
 */
using System;
using System.Linq;
using System.Windows;
using Shared;
using Shared.Extensions;

namespace Addin.Common.DialogsWPF {

	public partial class UnknownTimeZoneDialog : WPFControls.Templates.MultiLangCustomWindow {
		private Action<string, TimeZoneInfo> onOkCallback;
		public TimeZoneInfo SelectedTimeZone { get; set; }
		private string mTimeZoneName = string.Empty;

		public UnknownTimeZoneDialog(string timeZoneName, Action<string, TimeZoneInfo> callback) {
			InitializeComponent();
			mTimeZoneName = timeZoneName;
			onOkCallback = callback;
			Title = Shared.Constants.ProductInfo.GenerateDialogCaption("Time Zones Management".Translate());
			msgText.Text = string.Format("identifications-for-tеime-zones".Translate(), timeZoneName);

			// Taken once, so every preview and the local and UTC labels show the moment the dialog
			// opened, not a live clock.
			var currentTime = DateTime.Now;
			// Attached before the combo is filled, so preselecting the local zone below already
			// fills the preview text.
			timeZonesCombobox.SelectionChanged += (s, e) => {
				unknownTimeText.Text =
					string.Format("current time in selected time zone".Translate(), timeZoneName,
					currentTime.ConvertTimeToUTC(TimeZoneInfo.Local).ConvertTimeFromUTC((TimeZoneInfo)timeZonesCombobox.SelectedItem).ToShortTimeString());
			};

			foreach (var zoneInfo in TimeZoneInfo.GetSystemTimeZones().OrderBy(x => x.BaseUtcOffset)) {
				timeZonesCombobox.Items.Add(zoneInfo);
				// The local zone is matched by display name. If nothing matches, no item is
				// selected and SelectedTimeZone stays null.
				if (zoneInfo.DisplayName == TimeZoneInfo.Local.DisplayName) {
					timeZonesCombobox.SelectedItem = zoneInfo;
					SelectedTimeZone = zoneInfo;
				}
			}

			localTimeText.Text = string.Format("current system time".Translate(), currentTime.ToShortTimeString());
			utcTimeText.Text = string.Format("current utc".Translate(), currentTime.ConvertTimeToUTC(TimeZoneInfo.Local).ToShortTimeString());

			okButton.Click += (s, e) => {
				SelectedTimeZone = (TimeZoneInfo)timeZonesCombobox.SelectedItem;
				if (onOkCallback != null) {
					onOkCallback(mTimeZoneName, SelectedTimeZone);
				}

				DialogResult = true;
				Close();
			};

			cancelButton.Click += (s, e) => {
				DialogResult = false;
				Close();
			};
		}
	}
}
