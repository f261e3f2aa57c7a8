using System;
using System.Collections.Generic;
using System.Linq;
using OutlookGmailSync.Interfaces;
using OutlookGmailSync.Managers;
using Shared.Constants;
using GoogleTask = Google.Apis.Tasks.v1.Data.Task;
using Outlook = Microsoft.Office.Interop.Outlook;
using TaskStruct = Shared.ExtMAPI.ExtMAPIWrapper.TaskStruct;

namespace OutlookGmailSync.Core.Tasks
{
    /// <summary>
    /// Common form of one task from either side: Type is Outlook for an Outlook task and
    /// ItemTypeGoogle for a Google one. Dates are dates (no time); a missing one is null.
    /// </summary>
    public class GeneralTask : IGeneralItem
    {
        /// <summary>The date Outlook reads for an empty date field ("None").</summary>
        private static readonly DateTime OutlookNoDate = new DateTime(4501, 1, 1);

        public ItemSourceType Type { get; set; }
        public string Id { get; set; }
        public bool IsDuplicate { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>Outlook's start date; Google tasks have none.</summary>
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        public bool Complete { get; set; }
        public DateTime? DateCompleted { get; set; }
        public DateTime LastModifiedUTC { get; set; }

        public GeneralTask(Outlook.TaskItem task)
            : this(task, null)
        {
        }

        /// <summary>
        /// The MAPI data, when there is some, gives the body (read faster than through the object model).
        /// </summary>
        public GeneralTask(Outlook.TaskItem task, TaskStruct? mapiData)
        {
            Type = ItemSourceType.Outlook;
            Id = task.EntryID;
            Subject = task.Subject ?? string.Empty;
            Body = (mapiData.HasValue ? mapiData.Value.Body : task.Body) ?? string.Empty;
            StartDate = OutlookDate(task.StartDate);
            DueDate = OutlookDate(task.DueDate);
            Complete = task.Status == Outlook.OlTaskStatus.olTaskComplete;
            DateCompleted = Complete ? OutlookDate(task.DateCompleted) : null;
            LastModifiedUTC = task.LastModificationTime.ConvertTimeToUTC(TimeZoneInfo.Local);
        }

        public GeneralTask(GoogleTask task)
        {
            Type = ItemSourceType.ItemTypeGoogle;
            Id = task.Id;
            Subject = task.Title ?? string.Empty;
            Body = task.Notes ?? string.Empty;
            DueDate = task.Due.HasValue ? task.Due.Value.Date : (DateTime?)null;
            Complete = task.Status == GoogleTask.CompletedStatus;
            DateCompleted = Complete && task.Completed.HasValue ? task.Completed.Value.ToLocalTime().Date : (DateTime?)null;
            LastModifiedUTC = DateTime.SpecifyKind(task.Updated, DateTimeKind.Utc);
        }

        private static DateTime? OutlookDate(DateTime date)
        {
            return date >= OutlookNoDate ? (DateTime?)null : date.Date;
        }

        /// <summary>
        /// A completed task is left out of a load by date when it was completed and last changed
        /// before the filter date.
        /// </summary>
        public static bool SkipTaskByDate(Outlook.TaskItem task, DateTime filterUtcDate)
        {
            return task.Status == Outlook.OlTaskStatus.olTaskComplete
                && task.DateCompleted.ConvertTimeToUTC(TimeZoneInfo.Local) < filterUtcDate
                && task.LastModificationTime.ConvertTimeToUTC(TimeZoneInfo.Local) < filterUtcDate;
        }

        public static bool SkipTaskByDate(GoogleTask task, DateTime filterUtcDate)
        {
            return task.Status == GoogleTask.CompletedStatus && task.Completed < filterUtcDate && task.Updated < filterUtcDate;
        }

        /// <summary>
        /// After this call both tasks hold the same values; MergeRulesManager picks each value by
        /// the relation's direction and the two sides' change times.
        /// </summary>
        public void Merge(GeneralTask task)
        {
            var google = Type == ItemSourceType.ItemTypeGoogle ? this : task;
            var outlook = google == this ? task : this;
            Func<object, object, object> act = (googleValue, outlookValue) =>
                MergeRulesManager.MergeObjects(googleValue, google.LastModifiedUTC, outlookValue, outlook.LastModifiedUTC);

            Subject = task.Subject = (string)act(google.Subject, outlook.Subject);
            Body = task.Body = (string)act(google.Body, outlook.Body);
            DueDate = task.DueDate = (DateTime?)act(google.DueDate, outlook.DueDate);
            Complete = task.Complete = (bool)act(google.Complete, outlook.Complete);
            DateCompleted = task.DateCompleted = (DateTime?)act(google.DateCompleted, outlook.DateCompleted);
        }

        /// <summary>The same task, maybe changed since: the subjects match.</summary>
        public bool WeakEquals(GeneralTask task)
        {
            return task != null && Subject == task.Subject;
        }

        /// <summary>Id, Type, the start date and the change and completion times take no part.</summary>
        public override bool Equals(object obj)
        {
            var task = obj as GeneralTask;
            return task != null && Subject == task.Subject && Body == task.Body && DueDate == task.DueDate && Complete == task.Complete;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>Writes the values into the Outlook task; saving is left to the caller.</summary>
        public void Update(Outlook.TaskItem task)
        {
            task.Subject = Subject;
            task.Body = Body;
            if (StartDate.HasValue)
            {
                task.StartDate = StartDate.Value;
            }
            task.DueDate = DueDate ?? OutlookNoDate;
            if (Complete)
            {
                task.Status = Outlook.OlTaskStatus.olTaskComplete;
                task.DateCompleted = DateCompleted ?? DateTime.Today;
            }
            else if (task.Status == Outlook.OlTaskStatus.olTaskComplete)
            {
                task.Status = Outlook.OlTaskStatus.olTaskNotStarted;
            }
        }

        /// <summary>Writes the values into the Google task; sending it is left to the caller.</summary>
        public void Update(GoogleTask task)
        {
            task.Title = Subject;
            task.Notes = Body;
            task.Due = DueDate.HasValue ? DateTime.SpecifyKind(DueDate.Value, DateTimeKind.Utc) : (DateTime?)null;
            task.Status = Complete ? GoogleTask.CompletedStatus : GoogleTask.NeedsAction;
            task.Completed = Complete ? (DateCompleted ?? DateTime.Today).ToUniversalTime() : (DateTime?)null;
        }

        /// <summary>Debug text, one "name - value" line per entry.</summary>
        public string GenerateAdditionalInfo()
        {
            var list = new List<Tuple<string, string>>
            {
                Tuple.Create("Type", Type.ToString()),
                Tuple.Create("Subject", Subject),
                Tuple.Create("DueDate", DueDate.ToString()),
                Tuple.Create("Complete", Complete.ToString())
            };
            return string.Join(Environment.NewLine, list.Select(x => string.Format("{0} - {1}", x.Item1, x.Item2)));
        }
    }
}
