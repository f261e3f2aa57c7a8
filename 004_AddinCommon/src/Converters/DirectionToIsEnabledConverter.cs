/*
 * Decides whether a sync-direction choice is enabled for a relation row. The converter parameter
 * names a CalendarSyncSource, and the bound SyncRelationItemViewModel's relation model supplies
 * the read-only flags of its calendars or contact folder. A direction is disabled only when it
 * would write into a read-only side, and every other case yields true.
 */
using Shared.Constants;
using System;
using System.Windows.Data;

namespace Addin.Common.Converters
{
    public class DirectionToIsEnabledConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter must be a CalendarSyncSource member name, such as "TwoWays"; an
            // unknown name makes Enum.Parse throw.
            var param = (CalendarSyncSource)Enum.Parse(typeof(CalendarSyncSource), parameter.ToString());

            var relationModel = (ViewModels.SyncRelationItemViewModel)value;
            var calendarModel = relationModel.GetRelationModel() as SqliteProcessing.DbObjects.GoogleOutlookCalendarRelation;
            if (calendarModel != null)
            {
                switch (param)
                {
                    case CalendarSyncSource.Google:
                        // Syncing from Google writes into Outlook, so the Outlook calendar must be
                        // writable.
                        return !calendarModel.OutlookCalendar.IsReadOnly;
                    case CalendarSyncSource.TwoWays:
                        // Two-way sync writes into both sides, so both calendars must be writable.
                        return !calendarModel.GoogleCalendar.IsReadOnly && !calendarModel.OutlookCalendar.IsReadOnly;
                    case CalendarSyncSource.Outlook:
                        // Syncing from Outlook writes into Google, so only the Google calendar's
                        // flag matters.
                        return !calendarModel.GoogleCalendar.IsReadOnly;
                }
            }

            var contactModel = relationModel.GetRelationModel() as SqliteProcessing.DbObjects.GoogleOutlookContactRelation;
            if (contactModel != null)
            {
                // For contacts only the Outlook folder is checked; an Outlook-direction choice stays
                // enabled.
                if (param == CalendarSyncSource.Google || param == CalendarSyncSource.TwoWays)
                {
                    return !contactModel.OutlookContactFolder.IsReadOnly;
                }
            }

            // Reached for other relation types, for contacts with the Outlook direction, and for
            // enum values outside the three calendar cases.
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A binding that tries to write back from this converter throws.
            throw new NotSupportedException();
        }
    }
}
