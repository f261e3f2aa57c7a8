/*
 * Pairs an Outlook calendar with a Google calendar, together with a merge direction and an enabled
 * flag. It raises OnObjectChanged whenever one of these four values changes. Every setter goes
 * through SetProperty, which compares the old and new values before storing.
 */
namespace Shared.Core
{
    using Constants;
    using System;

    public class CalendarSyncRelation : IChangableObject
    {
        /// <summary>
        /// Defaults to syncing in both directions.
        /// </summary>
        private CalendarSyncSource mMergeDirection = CalendarSyncSource.Both;
        private OutlookCalendarInfo mOutlookCalendar;
        private GoogleCalendarInfo mGoogleCalendar;
        private bool mIsEnabled;
        private EventHandler OnObjectChangedEv;

        #region Public member variables
        public OutlookCalendarInfo OutlookCalendar
        {
            get
            {
                return mOutlookCalendar;
            }

            set
            {
                SetProperty(ref mOutlookCalendar, value);
            }
        }

        public GoogleCalendarInfo GoogleCalendar
        {
            get
            {
                return mGoogleCalendar;
            }

            set
            {
                SetProperty(ref mGoogleCalendar, value);
            }
        }

        public CalendarSyncSource MergeDirection
        {
            get
            {
                return mMergeDirection;
            }
            set
            {
                SetProperty(ref mMergeDirection, value);
            }
        }

        public bool IsEnabled
        {
            get
            {
                return mIsEnabled;
            }
            set
            {
                SetProperty(ref mIsEnabled, value);
            }
        }
        #endregion

        /// <summary>
        /// Raises the event when the stored value was null or isn't Equal to the new one. For the
        /// bool and the enum the null test never holds, so setting IsEnabled to false twice raises
        /// once. For the calendar references a null old value always raises, even when null is
        /// assigned again.
        /// </summary>
        private void SetProperty<T>(ref T oldValue, T newValue)
        {
            if (oldValue == null || !oldValue.Equals(newValue))
            {
                oldValue = newValue;
                if (OnObjectChangedEv != null)
                    OnObjectChangedEv(this, EventArgs.Empty);
            }
        }

        public event EventHandler OnObjectChanged
        {
            add
            {
                OnObjectChangedEv += value;
            }
            remove
            {
                OnObjectChangedEv -= value;
            }
        }
    }
}
