// Stand-in for Outlook's object model: the items of the stand-in Outlook (not Outlook; see the README).
// An item keeps its properties by name; Save puts it in its folder (stamping EntryID and the times),
// Delete moves it to Deleted Items (and deletes it for good from there), SaveAs writes it to a file.
// The item classes are public with real properties, so that code reading them through dynamic or
// reflection, and the filters of Find/Restrict, find them by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>An item of the stand-in store; it joins its folder's items when it is saved.</summary>
    public class StandInItem
    {
        /// <summary>The date Outlook reads for an empty date field ("None").</summary>
        public static readonly DateTime NoDate = new DateTime(4501, 1, 1);

        /// <summary>The folder the item is in, or, while it is unsaved, the folder Save puts it in.</summary>
        internal FolderClass folder;
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal readonly AttachmentsClass attachments = new AttachmentsClass();
        /// <summary>The item as last saved, written to the profile file (StandInProfile.cs).</summary>
        internal XElement saved;

        internal StandInItem(FolderClass folder, OlItemType itemType)
        {
            this.folder = folder;
            ItemType = itemType;
            MessageClass = MessageClasses.For(itemType);
        }

        /// <summary>A new, unsaved item of a type, to be saved in the folder given.</summary>
        internal static StandInItem Create(FolderClass folder, OlItemType itemType)
        {
            switch (itemType)
            {
                case OlItemType.olMailItem: return new MailItemClass(folder);
                case OlItemType.olContactItem: return new ContactItemClass(folder);
                case OlItemType.olAppointmentItem: return new AppointmentItemClass(folder);
                case OlItemType.olTaskItem: return new TaskItemClass(folder);
                default: return new StandInItem(folder, itemType);
            }
        }

        public OlItemType ItemType { get; }
        public string MessageClass { get; set; }
        public string EntryID { get; internal set; } = string.Empty;
        public DateTime CreationTime { get; internal set; } = NoDate;
        public DateTime LastModificationTime { get; internal set; } = NoDate;
        public object Parent => folder;

        public void Save()
        {
            StandInProfile.Commit(() =>
            {
                // Times are kept to the second, as Outlook shows them.
                DateTime now = DateTime.Now;
                now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
                if (EntryID.Length == 0)
                {
                    EntryID = StandInIds.New();
                    CreationTime = now;
                }
                if (!folder.contents.Contains(this)) { folder.contents.Add(this); }
                LastModificationTime = now;
                saved = StandInXml.WriteItem(this);
            }, this);
        }

        /// <summary>
        /// Moves a saved item to its store's Deleted Items under a new entry ID, as Outlook does; an item already
        /// there is deleted for good, and an unsaved item is only dropped.
        /// </summary>
        public void Delete()
        {
            if (EntryID.Length == 0) { return; }
            StandInProfile.Commit(() =>
            {
                folder.contents.Remove(this);
                FolderClass deletedItems = folder.store.DeletedItems;
                if (folder == deletedItems) { return; }
                folder = deletedItems;
                EntryID = StandInIds.New();
                LastModificationTime = DateTime.Now;
                folder.contents.Add(this);
                saved = StandInXml.WriteItem(this);
            }, this);
        }

        /// <summary>Writes the item to a file in the format asked (see StandInFiles.cs); Type left out follows the file's extension.</summary>
        public void SaveAs(string Path, object Type = null) => StandInFiles.SaveAs(this, Path, Type);

        /// <summary>The value of a property, or its default while it has not been set.</summary>
        protected T Get<T>(T fallback, [CallerMemberName] string name = null)
        {
            StandInProfile.RefreshSoon();
            if (!values.TryGetValue(name, out object value) || value == null) { return fallback; }
            if (typeof(T).IsEnum) { return (T)Enum.ToObject(typeof(T), value); }
            return (T)Convert.ChangeType(value, typeof(T));
        }

        protected string Text([CallerMemberName] string name = null) => Get(string.Empty, name);

        protected void Set(object value, [CallerMemberName] string name = null)
        {
            // Dates carry no kind through COM: a value is kept as the clock time given.
            if (value is DateTime date) { value = DateTime.SpecifyKind(date, DateTimeKind.Unspecified); }
            values[name] = value;
        }
    }

    /// <summary>A mail item: it keeps its subject, recipients, body and attached files.</summary>
    public class MailItemClass : StandInItem, MailItem
    {
        internal MailItemClass(FolderClass folder) : base(folder, OlItemType.olMailItem) { }

        public Attachments Attachments => attachments;
        public string Subject { get => Text(); set => Set(value); }
        public string To { get => Text(); set => Set(value); }
        public string Body { get => Text(); set => Set(value); }

        /// <summary>Opens the item in an inspector; the stand-in shows no window, so Modal waits for nothing.</summary>
        public void Display(object Modal = null) => ApplicationClass.inspectors.Open(this);

        /// <summary>Closes the item's inspector; olSave saves the item first, otherwise an unsaved item stays out of its folder.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            if (SaveMode == OlInspectorClose.olSave) { Save(); }
            ApplicationClass.inspectors.Close(this);
        }
    }

    /// <summary>A contact: its name, e-mail, address, phone and other fields, and its picture as an attachment.</summary>
    public class ContactItemClass : StandInItem, ContactItem
    {
        /// <summary>The attachment that holds a contact's picture, as Outlook names it.</summary>
        internal const string PictureName = "ContactPicture.jpg";

        internal ContactItemClass(FolderClass folder) : base(folder, OlItemType.olContactItem) { }

        public Attachments Attachments => attachments;
        public string Body { get => Text(); set => Set(value); }
        public string Categories { get => Text(); set => Set(value); }
        public string Title { get => Text(); set => Set(value); }
        public string FirstName { get => Text(); set => Set(value); }
        public string MiddleName { get => Text(); set => Set(value); }
        public string LastName { get => Text(); set => Set(value); }
        public string Suffix { get => Text(); set => Set(value); }

        /// <summary>The name parts in order, as Outlook composes the full name.</summary>
        public string FullName =>
            string.Join(" ", new[] { Title, FirstName, MiddleName, LastName, Suffix }.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));

        public string NickName { get => Text(); set => Set(value); }
        public string CompanyName { get => Text(); set => Set(value); }
        public string FileAs { get => Text(); set => Set(value); }
        public string JobTitle { get => Text(); set => Set(value); }
        public string Email1Address { get => Text(); set => Set(value); }
        public string Email2Address { get => Text(); set => Set(value); }
        public string Email3Address { get => Text(); set => Set(value); }
        public string IMAddress { get => Text(); set => Set(value); }
        public string WebPage { get => Text(); set => Set(value); }
        public DateTime Birthday { get => Get(NoDate); set => Set(value); }
        public DateTime Anniversary { get => Get(NoDate); set => Set(value); }
        public string HomeAddressStreet { get => Text(); set => Set(value); }
        public string HomeAddressPostOfficeBox { get => Text(); set => Set(value); }
        public string HomeAddressCity { get => Text(); set => Set(value); }
        public string HomeAddressState { get => Text(); set => Set(value); }
        public string HomeAddressPostalCode { get => Text(); set => Set(value); }
        public string HomeAddressCountry { get => Text(); set => Set(value); }
        public string BusinessAddressStreet { get => Text(); set => Set(value); }
        public string BusinessAddressPostOfficeBox { get => Text(); set => Set(value); }
        public string BusinessAddressCity { get => Text(); set => Set(value); }
        public string BusinessAddressState { get => Text(); set => Set(value); }
        public string BusinessAddressPostalCode { get => Text(); set => Set(value); }
        public string BusinessAddressCountry { get => Text(); set => Set(value); }
        public string OtherAddressStreet { get => Text(); set => Set(value); }
        public string OtherAddressPostOfficeBox { get => Text(); set => Set(value); }
        public string OtherAddressCity { get => Text(); set => Set(value); }
        public string OtherAddressState { get => Text(); set => Set(value); }
        public string OtherAddressPostalCode { get => Text(); set => Set(value); }
        public string OtherAddressCountry { get => Text(); set => Set(value); }
        public string MobileTelephoneNumber { get => Text(); set => Set(value); }
        public string BusinessTelephoneNumber { get => Text(); set => Set(value); }
        public string Business2TelephoneNumber { get => Text(); set => Set(value); }
        public string HomeTelephoneNumber { get => Text(); set => Set(value); }
        public string Home2TelephoneNumber { get => Text(); set => Set(value); }
        public string BusinessFaxNumber { get => Text(); set => Set(value); }
        public string HomeFaxNumber { get => Text(); set => Set(value); }
        public string OtherFaxNumber { get => Text(); set => Set(value); }
        public string PagerNumber { get => Text(); set => Set(value); }
        public string OtherTelephoneNumber { get => Text(); set => Set(value); }
        public string AssistantTelephoneNumber { get => Text(); set => Set(value); }
        public string CallbackTelephoneNumber { get => Text(); set => Set(value); }
        public string CarTelephoneNumber { get => Text(); set => Set(value); }
        public string CompanyMainTelephoneNumber { get => Text(); set => Set(value); }
        public string ISDNNumber { get => Text(); set => Set(value); }
        public string PrimaryTelephoneNumber { get => Text(); set => Set(value); }
        public string RadioTelephoneNumber { get => Text(); set => Set(value); }
        public string TelexNumber { get => Text(); set => Set(value); }
        public string TTYTDDTelephoneNumber { get => Text(); set => Set(value); }

        public bool HasPicture => attachments.list.Any(a => a.IsContactPicture);

        /// <summary>Attaches a copy of the picture file as the contact's picture, replacing any other; a missing file throws.</summary>
        public void AddPicture(string Path)
        {
            if (!File.Exists(Path))
            {
                throw new COMException("Cannot find this file. Verify the path and file name are correct.", -2147024894);
            }
            RemovePicture();
            attachments.list.Add(new AttachmentClass(PictureName, File.ReadAllBytes(Path)) { IsContactPicture = true });
        }

        public void RemovePicture() => attachments.list.RemoveAll(a => a.IsContactPicture);

        internal byte[] Picture => attachments.list.FirstOrDefault(a => a.IsContactPicture)?.Content;
    }

    /// <summary>An appointment; with a recurrence pattern it is the master of a series.</summary>
    public class AppointmentItemClass : StandInItem, AppointmentItem
    {
        internal RecurrencePatternClass pattern;

        /// <summary>A new appointment starts at the next half hour and lasts half an hour, as in Outlook.</summary>
        internal AppointmentItemClass(FolderClass folder) : base(folder, OlItemType.olAppointmentItem)
        {
            DateTime now = DateTime.Now;
            DateTime start = now.Date.AddMinutes((Math.Floor(now.TimeOfDay.TotalMinutes / 30) + 1) * 30);
            Set(start, nameof(Start));
            Set(start.AddMinutes(30), nameof(End));
        }

        public Attachments Attachments => attachments;
        public string Subject { get => Text(); set => Set(value); }
        public string Body { get => Text(); set => Set(value); }
        public string Location { get => Text(); set => Set(value); }

        /// <summary>Moving the start keeps the duration, as in Outlook.</summary>
        public DateTime Start
        {
            get => Get(NoDate);
            set
            {
                TimeSpan duration = End - Start;
                Set(value);
                Set(value + duration, nameof(End));
            }
        }

        public DateTime End { get => Get(NoDate); set => Set(value); }
        public bool AllDayEvent { get => Get(false); set => Set(value); }
        public bool ReminderSet { get => Get(true); set => Set(value); }
        public int ReminderMinutesBeforeStart { get => Get(15); set => Set(value); }
        public bool IsRecurring => pattern != null;
        public OlRecurrenceState RecurrenceState => pattern != null ? OlRecurrenceState.olApptMaster : OlRecurrenceState.olApptNotRecurring;

        /// <summary>The item's pattern; asking for it makes the item recurring (weekly from its start, with no end) as in Outlook.</summary>
        public RecurrencePattern GetRecurrencePattern() => pattern ?? (pattern = new RecurrencePatternClass(this));
    }

    /// <summary>A task (the project's _TaskItem declares what is read of it).</summary>
    public class TaskItemClass : StandInItem, TaskItem
    {
        internal TaskItemClass(FolderClass folder) : base(folder, OlItemType.olTaskItem) { }

        public Attachments Attachments => attachments;
        public string Subject { get => Text(); set => Set(value); }
        public string Body { get => Text(); set => Set(value); }
        public DateTime StartDate { get => Get(NoDate); set => Set(value); }
        public DateTime DueDate { get => Get(NoDate); set => Set(value); }

        /// <summary>A completion date completes the task, as in Outlook.</summary>
        public DateTime DateCompleted
        {
            get => Get(NoDate);
            set
            {
                Set(value);
                if (value.Date < NoDate) { Set(OlTaskStatus.olTaskComplete, nameof(Status)); }
            }
        }

        /// <summary>Completing a task dates it today when it has no completion date; reopening it clears the date.</summary>
        public OlTaskStatus Status
        {
            get => Get(OlTaskStatus.olTaskNotStarted);
            set
            {
                Set(value);
                if (value == OlTaskStatus.olTaskComplete && DateCompleted >= NoDate) { Set(DateTime.Today, nameof(DateCompleted)); }
                if (value != OlTaskStatus.olTaskComplete) { Set(NoDate, nameof(DateCompleted)); }
            }
        }

        /// <summary>True for a completed task (MAPI's task-complete flag).</summary>
        public bool Complete => Status == OlTaskStatus.olTaskComplete;

        /// <summary>The stand-in makes no recurring tasks.</summary>
        public bool IsRecurring => false;
    }

    internal class AttachmentsClass : Attachments
    {
        internal readonly List<AttachmentClass> list = new List<AttachmentClass>();

        /// <summary>Attaches a copy of the file at Source, read now as Outlook does; a missing file throws.</summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            var path = (string)Source;
            if (!File.Exists(path))
            {
                throw new COMException("Cannot find this file. Verify the path and file name are correct.", -2147024894);
            }
            var attachment = new AttachmentClass(Path.GetFileName(path.Replace('\\', Path.DirectorySeparatorChar)), File.ReadAllBytes(path));
            if (!StandInArgs.IsMissing(DisplayName)) { attachment.DisplayName = (string)DisplayName; }
            list.Add(attachment);
            return attachment;
        }

        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
    }

    internal class AttachmentClass : Attachment
    {
        public AttachmentClass(string fileName, byte[] content)
        {
            FileName = fileName;
            DisplayName = fileName;
            Content = content;
        }

        internal string FileName { get; }
        internal byte[] Content { get; }
        /// <summary>Set on the attachment that AddPicture makes; HasPicture reads it.</summary>
        internal bool IsContactPicture { get; set; }

        public string DisplayName { get; set; }

        /// <summary>Writes a copy of the attached file.</summary>
        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, Content);
    }

    /// <summary>
    /// An appointment's recurrence, kept in step as Outlook keeps it: a new type resets the other fields from
    /// the pattern's start, the count and the end date follow each other, and the start, start time and
    /// duration move the appointment itself.
    /// </summary>
    public class RecurrencePatternClass : RecurrencePattern
    {
        /// <summary>The end date a pattern without end reads as.</summary>
        internal static readonly DateTime NoEnd = new DateTime(4500, 8, 31);
        private readonly AppointmentItemClass owner;
        internal OlRecurrenceType type;
        internal int interval, dayOfMonth, instance, monthOfYear, occurrences, duration;
        internal OlDaysOfWeek dayOfWeekMask;
        internal DateTime patternStartDate, patternEndDate, startTime, endTime;
        internal bool noEndDate;

        /// <summary>A new pattern: weekly on the appointment's day, from its start, with no end.</summary>
        internal RecurrencePatternClass(AppointmentItemClass owner, bool fromOwner = true)
        {
            this.owner = owner;
            if (!fromOwner) { return; }
            DateTime start = owner.Start;
            patternStartDate = start.Date;
            startTime = start;
            duration = (int)Math.Round((owner.End - start).TotalMinutes);
            endTime = start.AddMinutes(duration);
            type = OlRecurrenceType.olRecursWeekly;
            Reset();
            noEndDate = true;
            patternEndDate = NoEnd;
        }

        public OlRecurrenceType RecurrenceType
        {
            get => type;
            set { type = value; Reset(); FollowCount(); }
        }

        public int Interval { get => interval; set { interval = value; FollowCount(); } }
        public int DayOfMonth { get => dayOfMonth; set { dayOfMonth = value; FollowCount(); } }
        public OlDaysOfWeek DayOfWeekMask { get => dayOfWeekMask; set { dayOfWeekMask = value; FollowCount(); } }
        public int Instance { get => instance; set { instance = value; FollowCount(); } }
        public int MonthOfYear { get => monthOfYear; set { monthOfYear = value; FollowCount(); } }

        public DateTime PatternStartDate
        {
            get => patternStartDate;
            set { patternStartDate = value.Date; FollowCount(); MoveOwner(); }
        }

        public DateTime StartTime
        {
            get => startTime;
            set { startTime = value; endTime = value.AddMinutes(duration); MoveOwner(); }
        }

        public int Duration
        {
            get => duration;
            set { duration = value; endTime = startTime.AddMinutes(value); MoveOwner(); }
        }

        /// <summary>A full date and time on or after the start gives the duration; a bare time gives it within the day.</summary>
        public DateTime EndTime
        {
            get => endTime;
            set
            {
                endTime = value;
                DateTime start = patternStartDate + startTime.TimeOfDay;
                double minutes = value >= start ? (value - start).TotalMinutes : (value.TimeOfDay - startTime.TimeOfDay).TotalMinutes;
                duration = (int)Math.Round(minutes < 0 ? minutes + 1440 : minutes);
                MoveOwner();
            }
        }

        /// <summary>A count ends the series at its last occurrence.</summary>
        public int Occurrences
        {
            get => occurrences;
            set { occurrences = value; noEndDate = false; FollowCount(); }
        }

        /// <summary>An end date counts the occurrences up to it.</summary>
        public DateTime PatternEndDate
        {
            get => patternEndDate;
            set
            {
                patternEndDate = value.Date;
                noEndDate = false;
                occurrences = Dates().TakeWhile(d => d <= patternEndDate).Count();
            }
        }

        public bool NoEndDate
        {
            get => noEndDate;
            set
            {
                noEndDate = value;
                if (value) { occurrences = 0; patternEndDate = NoEnd; }
                else if (occurrences <= 0) { occurrences = 10; FollowCount(); }
            }
        }

        /// <summary>The other fields of a new type, taken from the pattern's start.</summary>
        private void Reset()
        {
            DateTime start = patternStartDate;
            interval = 1;
            dayOfWeekMask = type == OlRecurrenceType.olRecursDaily || type == OlRecurrenceType.olRecursMonthly || type == OlRecurrenceType.olRecursYearly
                ? 0 : (OlDaysOfWeek)(1 << (int)start.DayOfWeek);
            dayOfMonth = type == OlRecurrenceType.olRecursMonthly || type == OlRecurrenceType.olRecursYearly ? start.Day : 0;
            monthOfYear = type == OlRecurrenceType.olRecursYearly || type == OlRecurrenceType.olRecursYearNth ? start.Month : 0;
            instance = type == OlRecurrenceType.olRecursMonthNth || type == OlRecurrenceType.olRecursYearNth ? Math.Min(5, (start.Day - 1) / 7 + 1) : 0;
        }

        private void FollowCount()
        {
            if (!noEndDate && occurrences > 0)
            {
                patternEndDate = Dates().Skip(occurrences - 1).DefaultIfEmpty(NoEnd).First();
            }
        }

        private void MoveOwner()
        {
            DateTime start = patternStartDate + startTime.TimeOfDay;
            owner.values[nameof(AppointmentItemClass.Start)] = start;
            owner.values[nameof(AppointmentItemClass.End)] = start.AddMinutes(duration);
        }

        /// <summary>The dates of the occurrences, from the pattern's start on.</summary>
        internal IEnumerable<DateTime> Dates()
        {
            DateTime start = patternStartDate.Date;
            int step = Math.Max(1, interval);
            switch (type)
            {
                case OlRecurrenceType.olRecursDaily:
                    for (DateTime d = start; d < NoEnd; d = d.AddDays(step)) { yield return d; }
                    break;
                case OlRecurrenceType.olRecursWeekly:
                    int mask = dayOfWeekMask == 0 ? 1 << (int)start.DayOfWeek : (int)dayOfWeekMask;
                    for (DateTime week = start.AddDays(-(int)start.DayOfWeek); week < NoEnd; week = week.AddDays(7 * step))
                    {
                        for (int day = 0; day < 7; day++)
                        {
                            DateTime d = week.AddDays(day);
                            if ((mask & (1 << day)) != 0 && d >= start) { yield return d; }
                        }
                    }
                    break;
                case OlRecurrenceType.olRecursMonthly:
                case OlRecurrenceType.olRecursMonthNth:
                case OlRecurrenceType.olRecursYearly:
                case OlRecurrenceType.olRecursYearNth:
                    bool yearly = type == OlRecurrenceType.olRecursYearly || type == OlRecurrenceType.olRecursYearNth;
                    // A yearly interval counts years, or months in steps of twelve as newer Outlooks write it.
                    int months = yearly ? 12 * (step >= 12 && step % 12 == 0 ? step / 12 : step) : step;
                    DateTime first = yearly
                        ? new DateTime(start.Year, Math.Max(1, Math.Min(12, monthOfYear == 0 ? start.Month : monthOfYear)), 1)
                        : new DateTime(start.Year, start.Month, 1);
                    if (first > start) { first = first.AddMonths(-months); }
                    for (DateTime month = first; month < NoEnd; month = month.AddMonths(months))
                    {
                        DateTime? d = type == OlRecurrenceType.olRecursMonthly || type == OlRecurrenceType.olRecursYearly
                            ? month.AddDays(Math.Min(Math.Max(1, dayOfMonth), DateTime.DaysInMonth(month.Year, month.Month)) - 1)
                            : NthDay(month);
                        if (d.HasValue && d.Value >= start) { yield return d.Value; }
                    }
                    break;
            }
        }

        /// <summary>The Instance-th day of the month among the days of the mask; 5 is the last.</summary>
        private DateTime? NthDay(DateTime month)
        {
            int mask = dayOfWeekMask == 0 ? 0x7F : (int)dayOfWeekMask;
            var days = Enumerable.Range(0, DateTime.DaysInMonth(month.Year, month.Month)).Select(i => month.AddDays(i))
                .Where(d => (mask & (1 << (int)d.DayOfWeek)) != 0).ToList();
            if (days.Count == 0) { return null; }
            if (instance >= 5) { return days[days.Count - 1]; }
            int index = Math.Max(1, instance) - 1;
            return index < days.Count ? days[index] : (DateTime?)null;
        }
    }
}
