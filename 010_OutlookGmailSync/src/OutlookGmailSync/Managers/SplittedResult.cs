using System.Collections.Generic;

namespace OutlookGmailSync.Managers
{
    /// <summary>
    /// The items of a sync sorted into what is added, updated or deleted on each side (as
    /// SplitAppointmentsResult does appointments); every list starts empty.
    /// </summary>
    public class SplittedResult<T>
    {
        public List<T> AddToOutlookList { get; set; } = new List<T>();
        public List<T> AddToGoogleList { get; set; } = new List<T>();
        public List<T> UpdateOutlookList { get; set; } = new List<T>();
        public List<T> UpdateGoogleList { get; set; } = new List<T>();
        public List<T> DeleteFromOutlookList { get; set; } = new List<T>();
        public List<T> DeleteFromGoogleList { get; set; } = new List<T>();
    }
}
