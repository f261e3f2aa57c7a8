/*
 * Groups appointments by the action each one needs: adding, updating or deleting on the Outlook
 * side or on the Google side.
 */
using CalendarAPI;
using Shared.Core;
using System.Collections.Generic;

namespace OutlookGmailSync.Managers
{
    public class SplitAppointmentsResult
    {
        public List<GeneralAppointment> AddToOutlookList { get; set; }
        public List<GeneralAppointment> AddToGoogleList { get; set; }
        public List<GeneralAppointment> UpdateOutlookList { get; set; }
        public List<GeneralAppointment> UpdateGoogleList { get; set; }
        public List<GeneralAppointment> DeleteFromOutlookList { get; set; }
        public List<GeneralAppointment> DeleteFromGoogleList { get; set; }

        /// <summary>
        /// Every list starts empty, so callers can add to any of the six lists without checking for
        /// null.
        /// </summary>
        public SplitAppointmentsResult()
        {
            AddToOutlookList = new List<GeneralAppointment>();
            AddToGoogleList = new List<GeneralAppointment>();
            UpdateOutlookList = new List<GeneralAppointment>();
            UpdateGoogleList = new List<GeneralAppointment>();
            DeleteFromOutlookList = new List<GeneralAppointment>();
            DeleteFromGoogleList = new List<GeneralAppointment>();
        }
    }
}
