// Stand-in for Outlook's object model: the files of the stand-in Outlook's SaveAs and
// NameSpace.OpenSharedItem (not Outlook; see the README). A contact is written as a vCard 3.0 (olVCard,
// .vcf), an appointment as an iCalendar VEVENT (olICal/olVCal, .ics/.vcs), and any item in the stand-in's
// own saved-item format (olMSG, olMSGUnicode, olTemplate; .msg/.oft), the item element of the profile
// file (StandInProfile.cs). OpenSharedItem and Application.CreateItemFromTemplate read all three back, by their
// content, into a new unsaved item.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Sends SaveAs to a vCard, iCalendar or XML writer, using the given type or, when the type is
    /// missing, one chosen from the file extension. Open picks a reader from how the file's text
    /// begins and fills a new item created in the first store's folder for new items of that type.
    /// ContentLine holds the parsing, escaping and 75-character folding shared by the vCard and
    /// iCalendar code.
    /// </summary>
    internal static class StandInFiles
    {
        private const int InvalidArgument = unchecked((int)0x80070057);

        public static void SaveAs(StandInItem item, string path, object type)
        {
            OlSaveAsType format = StandInArgs.IsMissing(type) ? FormatOf(path) : (OlSaveAsType)Convert.ToInt32(type);
            switch (format)
            {
                case OlSaveAsType.olVCard:
                    if (!(item is ContactItemClass contact)) { throw Unsupported(item, format); }
                    File.WriteAllText(path, VCard.Write(contact), new UTF8Encoding(false));
                    break;
                case OlSaveAsType.olICal:
                case OlSaveAsType.olVCal:
                    if (!(item is AppointmentItemClass appointment)) { throw Unsupported(item, format); }
                    File.WriteAllText(path, ICalendar.Write(appointment), new UTF8Encoding(false));
                    break;
                case OlSaveAsType.olMSG:
                case OlSaveAsType.olMSGUnicode:
                case OlSaveAsType.olTemplate:
                    var document = new XDocument(new XComment(" An item saved by the stand-in Outlook (not Outlook); see the README. "), StandInXml.WriteItem(item));
                    document.Save(path);
                    break;
                default:
                    throw Unsupported(item, format);
            }
        }

        /// <summary>A new, unsaved item read from a file, to be saved in its type's default folder.</summary>
        public static StandInItem Open(NameSpaceClass session, string path)
        {
            if (!File.Exists(path))
            {
                throw new COMException("Cannot open the file. Verify the path and file name are correct.", -2147024894);
            }
            string text = File.ReadAllText(path).TrimStart('\uFEFF', ' ', '\r', '\n', '\t');
            StoreClass store = session.stores[0];
            if (text.StartsWith("BEGIN:VCARD", StringComparison.OrdinalIgnoreCase))
            {
                var contact = new ContactItemClass(store.FolderForNewItems(OlItemType.olContactItem));
                VCard.Read(contact, text);
                return contact;
            }
            if (text.StartsWith("BEGIN:VCALENDAR", StringComparison.OrdinalIgnoreCase))
            {
                var appointment = new AppointmentItemClass(store.FolderForNewItems(OlItemType.olAppointmentItem));
                ICalendar.Read(appointment, text);
                return appointment;
            }
            if (text.StartsWith("<"))
            {
                XElement element = XDocument.Parse(text).Root;
                if (element?.Name == "item")
                {
                    OlItemType itemType = StandInXml.ItemTypeOf(element);
                    StandInItem item = StandInItem.Create(store.FolderForNewItems(itemType), itemType);
                    StandInXml.ReadItemContent(item, element);
                    return item;
                }
            }
            throw new COMException("The file is not a vCard, an iCalendar file or an item saved by the stand-in Outlook.", InvalidArgument);
        }

        private static OlSaveAsType FormatOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".vcf": return OlSaveAsType.olVCard;
                case ".ics": return OlSaveAsType.olICal;
                case ".vcs": return OlSaveAsType.olVCal;
                case ".oft": return OlSaveAsType.olTemplate;
                default: return OlSaveAsType.olMSG;
            }
        }

        private static COMException Unsupported(StandInItem item, OlSaveAsType format) =>
            new COMException(string.Format("The stand-in Outlook does not save a {0} as {1}.", item.GetType().Name, format), InvalidArgument);

        /// <summary>A line of a vCard or iCalendar file: name, parameters and value.</summary>
        internal class ContentLine
        {
            public string Name;
            public List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>();
            public string Value;

            /// <summary>The types of the line (TYPE=a,b or bare parameters), upper-case.</summary>
            public IEnumerable<string> Types => Parameters
                .Where(p => p.Key == "TYPE" || p.Value == null)
                .SelectMany(p => (p.Value ?? p.Key).Split(','))
                .Select(t => t.Trim().ToUpperInvariant())
                .Where(t => t.Length > 0);

            public string Parameter(string name) => Parameters.Where(p => p.Key == name).Select(p => p.Value).FirstOrDefault();

            /// <summary>The lines of a file, folded lines joined again.</summary>
            public static List<ContentLine> ReadAll(string text)
            {
                var lines = new List<string>();
                foreach (string raw in text.Replace("\r\n", "\n").Split('\n'))
                {
                    if ((raw.StartsWith(" ") || raw.StartsWith("\t")) && lines.Count > 0) { lines[lines.Count - 1] += raw.Substring(1); }
                    else if (raw.Length > 0) { lines.Add(raw); }
                }
                return lines.Select(Parse).Where(l => l != null).ToList();
            }

            private static ContentLine Parse(string line)
            {
                int colon = -1;
                bool quoted = false;
                for (int i = 0; i < line.Length; i++)
                {
                    if (line[i] == '"') { quoted = !quoted; }
                    else if (line[i] == ':' && !quoted) { colon = i; break; }
                }
                if (colon < 0) { return null; }
                string[] head = line.Substring(0, colon).Split(';');
                var result = new ContentLine { Name = head[0].Trim().ToUpperInvariant(), Value = line.Substring(colon + 1) };
                foreach (string parameter in head.Skip(1))
                {
                    int equals = parameter.IndexOf('=');
                    result.Parameters.Add(equals < 0
                        ? new KeyValuePair<string, string>(parameter.Trim().ToUpperInvariant(), null)
                        : new KeyValuePair<string, string>(parameter.Substring(0, equals).Trim().ToUpperInvariant(), parameter.Substring(equals + 1).Trim('"')));
                }
                return result;
            }

            /// <summary>Escapes a text value (RFC 2426/5545): backslash, comma, semicolon and line breaks.</summary>
            public static string Escape(string value) =>
                (value ?? string.Empty).Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");

            public static string Unescape(string value)
            {
                var result = new StringBuilder();
                for (int i = 0; i < value.Length; i++)
                {
                    if (value[i] == '\\' && i + 1 < value.Length)
                    {
                        char next = value[++i];
                        result.Append(next == 'n' || next == 'N' ? "\r\n" : next.ToString());
                    }
                    else { result.Append(value[i]); }
                }
                return result.ToString();
            }

            /// <summary>Splits a structured value on the separator, keeping escaped separators.</summary>
            public static List<string> Split(string value, char separator)
            {
                var parts = new List<string>();
                var part = new StringBuilder();
                for (int i = 0; i < value.Length; i++)
                {
                    if (value[i] == '\\' && i + 1 < value.Length) { part.Append(value[i]).Append(value[++i]); }
                    else if (value[i] == separator) { parts.Add(Unescape(part.ToString())); part.Clear(); }
                    else { part.Append(value[i]); }
                }
                parts.Add(Unescape(part.ToString()));
                return parts;
            }

            /// <summary>Folds a line at 75 characters, continuation lines starting with a space.</summary>
            public static void Append(StringBuilder builder, string line)
            {
                builder.Append(line, 0, Math.Min(75, line.Length)).Append("\r\n");
                for (int start = 75; start < line.Length; start += 74)
                {
                    builder.Append(' ').Append(line, start, Math.Min(74, line.Length - start)).Append("\r\n");
                }
            }
        }

        /// <summary>Contacts as vCard 3.0.</summary>
        internal static class VCard
        {
            /// <summary>The phone fields and the TEL types that stand for them; Home 2 and Business 2 are the second of their types.</summary>
            private static readonly (string Property, string Types)[] Phones =
            {
                ("MobileTelephoneNumber", "CELL,VOICE"),
                ("BusinessTelephoneNumber", "VOICE,WORK"),
                ("Business2TelephoneNumber", "VOICE,WORK"),
                ("HomeTelephoneNumber", "HOME,VOICE"),
                ("Home2TelephoneNumber", "HOME,VOICE"),
                ("BusinessFaxNumber", "FAX,WORK"),
                ("HomeFaxNumber", "FAX,HOME"),
                ("OtherFaxNumber", "FAX"),
                ("PagerNumber", "PAGER"),
                ("CarTelephoneNumber", "CAR,VOICE"),
                ("ISDNNumber", "ISDN"),
                ("PrimaryTelephoneNumber", "PREF,VOICE"),
                ("OtherTelephoneNumber", "VOICE"),
                ("CallbackTelephoneNumber", "VOICE,X-CALLBACK"),
                ("CompanyMainTelephoneNumber", "VOICE,X-COMPANY-MAIN"),
                ("AssistantTelephoneNumber", "VOICE,X-ASSISTANT"),
                ("RadioTelephoneNumber", "VOICE,X-RADIO"),
                ("TelexNumber", "X-TELEX"),
                ("TTYTDDTelephoneNumber", "X-TTYTDD"),
            };

            private static readonly (string Prefix, string Types)[] Addresses = { ("Home", "HOME"), ("Business", "WORK"), ("Other", "") };

            public static string Write(ContactItemClass contact)
            {
                var card = new StringBuilder();
                void Line(string line) => ContentLine.Append(card, line);
                string E(string value) => ContentLine.Escape(value);

                Line("BEGIN:VCARD");
                Line("VERSION:3.0");
                Line("N:" + string.Join(";", new[] { contact.LastName, contact.FirstName, contact.MiddleName, contact.Title, contact.Suffix }.Select(E)));
                Line("FN:" + E(contact.FullName));
                if (contact.NickName.Length > 0) { Line("NICKNAME:" + E(contact.NickName)); }
                if (contact.CompanyName.Length > 0) { Line("ORG:" + E(contact.CompanyName)); }
                if (contact.JobTitle.Length > 0) { Line("TITLE:" + E(contact.JobTitle)); }
                foreach (var phone in Phones)
                {
                    string number = (string)ItemFilter.PropertyValue(contact, phone.Property);
                    if (number.Length > 0) { Line("TEL;TYPE=" + phone.Types + ":" + E(number)); }
                }
                foreach (var address in Addresses)
                {
                    string[] parts = new[] { "PostOfficeBox", "", "Street", "City", "State", "PostalCode", "Country" }
                        .Select(p => p.Length == 0 ? string.Empty : (string)ItemFilter.PropertyValue(contact, address.Prefix + "Address" + p)).ToArray();
                    if (parts.Any(p => p.Length > 0))
                    {
                        Line("ADR" + (address.Types.Length > 0 ? ";TYPE=" + address.Types : string.Empty) + ":" + string.Join(";", parts.Select(E)));
                    }
                }
                var emails = new[] { contact.Email1Address, contact.Email2Address, contact.Email3Address };
                for (int i = 0; i < emails.Length; i++)
                {
                    if (emails[i].Length > 0) { Line("EMAIL;TYPE=INTERNET" + (i == 0 ? ",PREF" : string.Empty) + ":" + E(emails[i])); }
                }
                if (contact.WebPage.Length > 0) { Line("URL:" + E(contact.WebPage)); }
                if (contact.IMAddress.Length > 0) { Line("X-IMADDRESS:" + E(contact.IMAddress)); }
                if (contact.Birthday < StandInItem.NoDate) { Line("BDAY:" + contact.Birthday.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)); }
                if (contact.Anniversary < StandInItem.NoDate) { Line("X-ANNIVERSARY:" + contact.Anniversary.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)); }
                string[] categories = SplitCategories(contact.Categories);
                if (categories.Length > 0) { Line("CATEGORIES:" + string.Join(",", categories.Select(E))); }
                if (contact.Body.Length > 0) { Line("NOTE:" + E(contact.Body)); }
                byte[] picture = contact.Picture;
                if (picture != null) { Line("PHOTO;ENCODING=b;TYPE=" + ImageType(picture) + ":" + Convert.ToBase64String(picture)); }
                if (contact.LastModificationTime < StandInItem.NoDate)
                {
                    Line("REV:" + contact.LastModificationTime.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture));
                }
                Line("END:VCARD");
                return card.ToString();
            }

            public static void Read(ContactItemClass contact, string text)
            {
                var usedPhones = new HashSet<string>();
                int email = 0;
                foreach (ContentLine line in ContentLine.ReadAll(text))
                {
                    switch (line.Name)
                    {
                        case "N":
                            var name = ContentLine.Split(line.Value, ';');
                            string Part(int i) => i < name.Count ? name[i] : string.Empty;
                            contact.LastName = Part(0);
                            contact.FirstName = Part(1);
                            contact.MiddleName = Part(2);
                            contact.Title = Part(3);
                            contact.Suffix = Part(4);
                            break;
                        case "NICKNAME": contact.NickName = ContentLine.Unescape(line.Value); break;
                        case "ORG": contact.CompanyName = ContentLine.Split(line.Value, ';')[0]; break;
                        case "TITLE": contact.JobTitle = ContentLine.Unescape(line.Value); break;
                        case "TEL":
                            string property = PhoneFor(line.Types, usedPhones);
                            usedPhones.Add(property);
                            ContactProperty(contact, property, ContentLine.Unescape(line.Value));
                            break;
                        case "ADR":
                            var types = line.Types.ToList();
                            string prefix = types.Contains("HOME") ? "Home" : types.Contains("WORK") ? "Business" : "Other";
                            var parts = ContentLine.Split(line.Value, ';');
                            string[] fields = { "PostOfficeBox", "", "Street", "City", "State", "PostalCode", "Country" };
                            for (int i = 0; i < fields.Length && i < parts.Count; i++)
                            {
                                if (fields[i].Length > 0) { ContactProperty(contact, prefix + "Address" + fields[i], parts[i]); }
                            }
                            break;
                        case "EMAIL":
                            if (email < 3) { ContactProperty(contact, "Email" + (++email) + "Address", ContentLine.Unescape(line.Value)); }
                            break;
                        case "URL": contact.WebPage = ContentLine.Unescape(line.Value); break;
                        case "X-IMADDRESS": contact.IMAddress = ContentLine.Unescape(line.Value); break;
                        case "BDAY": contact.Birthday = ParseDate(line.Value); break;
                        case "X-ANNIVERSARY":
                        case "ANNIVERSARY": contact.Anniversary = ParseDate(line.Value); break;
                        case "CATEGORIES": contact.Categories = string.Join(", ", ContentLine.Split(line.Value, ',').Where(c => c.Trim().Length > 0)); break;
                        case "NOTE": contact.Body = ContentLine.Unescape(line.Value); break;
                        case "PHOTO":
                            string encoding = (line.Parameter("ENCODING") ?? string.Empty).ToUpperInvariant();
                            if (encoding == "B" || encoding == "BASE64" || line.Types.Contains("BASE64"))
                            {
                                byte[] picture = Convert.FromBase64String(line.Value.Trim());
                                contact.attachments.list.RemoveAll(a => a.IsContactPicture);
                                contact.attachments.list.Add(new AttachmentClass(ContactItemClass.PictureName, picture) { IsContactPicture = true });
                            }
                            break;
                    }
                }
            }

            /// <summary>The phone field of a TEL line: the first free field of the same types, else the nearest kind.</summary>
            private static string PhoneFor(IEnumerable<string> lineTypes, HashSet<string> used)
            {
                var types = new HashSet<string>(lineTypes.Where(t => t != "INTERNET"));
                string key = string.Join(",", types.OrderBy(t => t, StringComparer.Ordinal));
                string exact = Phones.Where(p => p.Types == key && !used.Contains(p.Property)).Select(p => p.Property).FirstOrDefault();
                if (exact != null) { return exact; }
                if (types.Contains("CELL")) { return "MobileTelephoneNumber"; }
                if (types.Contains("FAX")) { return types.Contains("WORK") ? "BusinessFaxNumber" : types.Contains("HOME") ? "HomeFaxNumber" : "OtherFaxNumber"; }
                if (types.Contains("PAGER")) { return "PagerNumber"; }
                if (types.Contains("HOME")) { return used.Contains("HomeTelephoneNumber") ? "Home2TelephoneNumber" : "HomeTelephoneNumber"; }
                if (types.Contains("WORK")) { return used.Contains("BusinessTelephoneNumber") ? "Business2TelephoneNumber" : "BusinessTelephoneNumber"; }
                return "OtherTelephoneNumber";
            }

            private static void ContactProperty(ContactItemClass contact, string property, string value) =>
                typeof(ContactItemClass).GetProperty(property).SetValue(contact, value, null);

            private static string[] SplitCategories(string categories) =>
                (categories ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).Where(c => c.Length > 0).ToArray();

            private static DateTime ParseDate(string value)
            {
                string text = value.Trim();
                string[] formats = { "yyyy-MM-dd", "yyyyMMdd", "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyyMMdd'T'HHmmss", "yyyyMMdd'T'HHmmss'Z'" };
                return DateTime.TryParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? date.Date : StandInItem.NoDate;
            }

            private static string ImageType(byte[] picture)
            {
                if (picture.Length > 3 && picture[0] == 0x89 && picture[1] == 'P' && picture[2] == 'N' && picture[3] == 'G') { return "PNG"; }
                if (picture.Length > 2 && picture[0] == 'G' && picture[1] == 'I' && picture[2] == 'F') { return "GIF"; }
                if (picture.Length > 1 && picture[0] == 'B' && picture[1] == 'M') { return "BMP"; }
                return "JPEG";
            }
        }

        /// <summary>Appointments as an iCalendar VEVENT (RFC 5545), their times in UTC and a series as an RRULE.</summary>
        internal static class ICalendar
        {
            private static readonly string[] Days = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

            public static string Write(AppointmentItemClass appointment)
            {
                var calendar = new StringBuilder();
                void Line(string line) => ContentLine.Append(calendar, line);
                string E(string value) => ContentLine.Escape(value);

                Line("BEGIN:VCALENDAR");
                Line("VERSION:2.0");
                Line("PRODID:-//Outlook stand-in//NONSGML//EN");
                Line("METHOD:PUBLISH");
                Line("BEGIN:VEVENT");
                Line("UID:" + (appointment.EntryID.Length > 0 ? appointment.EntryID : StandInIds.New()));
                Line("DTSTAMP:" + Utc(DateTime.Now));
                if (appointment.LastModificationTime < StandInItem.NoDate) { Line("LAST-MODIFIED:" + Utc(appointment.LastModificationTime)); }
                Line("SUMMARY:" + E(appointment.Subject));
                if (appointment.Location.Length > 0) { Line("LOCATION:" + E(appointment.Location)); }
                if (appointment.Body.Length > 0) { Line("DESCRIPTION:" + E(appointment.Body)); }
                if (appointment.AllDayEvent)
                {
                    Line("DTSTART;VALUE=DATE:" + appointment.Start.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                    Line("DTEND;VALUE=DATE:" + (appointment.End.Date > appointment.Start.Date ? appointment.End : appointment.Start.AddDays(1)).ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                }
                else
                {
                    Line("DTSTART:" + Utc(appointment.Start));
                    Line("DTEND:" + Utc(appointment.End));
                }
                if (appointment.pattern != null) { Line("RRULE:" + Rule(appointment.pattern)); }
                if (appointment.ReminderSet)
                {
                    Line("BEGIN:VALARM");
                    Line("ACTION:DISPLAY");
                    Line("DESCRIPTION:Reminder");
                    Line("TRIGGER:-PT" + appointment.ReminderMinutesBeforeStart.ToString(CultureInfo.InvariantCulture) + "M");
                    Line("END:VALARM");
                }
                Line("END:VEVENT");
                Line("END:VCALENDAR");
                return calendar.ToString();
            }

            public static void Read(AppointmentItemClass appointment, string text)
            {
                var lines = ContentLine.ReadAll(text);
                int begin = lines.FindIndex(l => l.Name == "BEGIN" && l.Value.Trim().Equals("VEVENT", StringComparison.OrdinalIgnoreCase));
                if (begin < 0) { throw new COMException("The iCalendar file holds no event.", InvalidArgument); }
                DateTime? start = null, end = null;
                string rule = null;
                bool inAlarm = false;
                appointment.ReminderSet = false;
                foreach (ContentLine line in lines.Skip(begin + 1))
                {
                    if (line.Name == "END" && line.Value.Trim().Equals("VEVENT", StringComparison.OrdinalIgnoreCase)) { break; }
                    if (line.Name == "BEGIN" && line.Value.Trim().Equals("VALARM", StringComparison.OrdinalIgnoreCase)) { inAlarm = true; continue; }
                    if (line.Name == "END" && line.Value.Trim().Equals("VALARM", StringComparison.OrdinalIgnoreCase)) { inAlarm = false; continue; }
                    if (inAlarm)
                    {
                        if (line.Name == "TRIGGER" && TryMinutesBefore(line.Value, out int minutes))
                        {
                            appointment.ReminderSet = true;
                            appointment.ReminderMinutesBeforeStart = minutes;
                        }
                        continue;
                    }
                    switch (line.Name)
                    {
                        case "SUMMARY": appointment.Subject = ContentLine.Unescape(line.Value); break;
                        case "LOCATION": appointment.Location = ContentLine.Unescape(line.Value); break;
                        case "DESCRIPTION": appointment.Body = ContentLine.Unescape(line.Value); break;
                        case "DTSTART":
                            start = Time(line);
                            appointment.AllDayEvent = line.Parameter("VALUE") == "DATE" || line.Value.Trim().Length == 8;
                            break;
                        case "DTEND": end = Time(line); break;
                        case "RRULE": rule = line.Value.Trim(); break;
                    }
                }
                if (start.HasValue)
                {
                    appointment.Start = start.Value;
                    appointment.End = end ?? (appointment.AllDayEvent ? start.Value.AddDays(1) : start.Value);
                }
                if (rule != null) { ReadRule((RecurrencePatternClass)appointment.GetRecurrencePattern(), rule, appointment.Start, appointment.End); }
            }

            private static string Rule(RecurrencePatternClass pattern)
            {
                var parts = new List<string>();
                string days = string.Join(",", Enumerable.Range(0, 7).Where(d => ((int)pattern.dayOfWeekMask & (1 << d)) != 0).Select(d => Days[d]));
                int interval = Math.Max(1, pattern.interval);
                int years = interval >= 12 && interval % 12 == 0 ? interval / 12 : interval;
                switch (pattern.type)
                {
                    case OlRecurrenceType.olRecursDaily: parts.Add("FREQ=DAILY"); parts.Add("INTERVAL=" + interval); break;
                    case OlRecurrenceType.olRecursWeekly:
                        parts.Add("FREQ=WEEKLY"); parts.Add("INTERVAL=" + interval);
                        if (days.Length > 0) { parts.Add("BYDAY=" + days); }
                        break;
                    case OlRecurrenceType.olRecursMonthly: parts.Add("FREQ=MONTHLY"); parts.Add("INTERVAL=" + interval); parts.Add("BYMONTHDAY=" + pattern.dayOfMonth); break;
                    case OlRecurrenceType.olRecursMonthNth:
                        parts.Add("FREQ=MONTHLY"); parts.Add("INTERVAL=" + interval); parts.Add("BYDAY=" + days); parts.Add("BYSETPOS=" + SetPosition(pattern.instance));
                        break;
                    case OlRecurrenceType.olRecursYearly:
                        parts.Add("FREQ=YEARLY"); parts.Add("INTERVAL=" + years); parts.Add("BYMONTH=" + pattern.monthOfYear); parts.Add("BYMONTHDAY=" + pattern.dayOfMonth);
                        break;
                    case OlRecurrenceType.olRecursYearNth:
                        parts.Add("FREQ=YEARLY"); parts.Add("INTERVAL=" + years); parts.Add("BYMONTH=" + pattern.monthOfYear);
                        parts.Add("BYDAY=" + days); parts.Add("BYSETPOS=" + SetPosition(pattern.instance));
                        break;
                }
                if (!pattern.noEndDate)
                {
                    parts.Add(pattern.occurrences > 0
                        ? "COUNT=" + pattern.occurrences
                        : "UNTIL=" + pattern.patternEndDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                }
                return string.Join(";", parts);
            }

            private static string SetPosition(int instance) => instance >= 5 ? "-1" : Math.Max(1, instance).ToString(CultureInfo.InvariantCulture);

            private static void ReadRule(RecurrencePatternClass pattern, string rule, DateTime start, DateTime end)
            {
                var parts = rule.Split(';').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                    .ToDictionary(p => p[0].Trim().ToUpperInvariant(), p => p[1].Trim(), StringComparer.Ordinal);
                string Part(string name) => parts.TryGetValue(name, out string value) ? value : null;
                int Number(string name, int fallback) => int.TryParse(Part(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : fallback;
                OlDaysOfWeek mask = 0;
                foreach (string day in (Part("BYDAY") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int index = Array.IndexOf(Days, day.Trim().Substring(Math.Max(0, day.Trim().Length - 2)).ToUpperInvariant());
                    if (index >= 0) { mask |= (OlDaysOfWeek)(1 << index); }
                }
                int position = Number("BYSETPOS", 0);
                bool nth = position != 0 && mask != 0;

                pattern.PatternStartDate = start.Date;
                pattern.StartTime = start;
                pattern.Duration = (int)Math.Round((end - start).TotalMinutes);
                switch ((Part("FREQ") ?? "WEEKLY").ToUpperInvariant())
                {
                    case "DAILY": pattern.RecurrenceType = OlRecurrenceType.olRecursDaily; break;
                    case "MONTHLY":
                        pattern.RecurrenceType = nth ? OlRecurrenceType.olRecursMonthNth : OlRecurrenceType.olRecursMonthly;
                        if (!nth) { pattern.DayOfMonth = Number("BYMONTHDAY", start.Day); }
                        break;
                    case "YEARLY":
                        pattern.RecurrenceType = nth ? OlRecurrenceType.olRecursYearNth : OlRecurrenceType.olRecursYearly;
                        pattern.MonthOfYear = Number("BYMONTH", start.Month);
                        if (!nth) { pattern.DayOfMonth = Number("BYMONTHDAY", start.Day); }
                        break;
                    default:
                        pattern.RecurrenceType = OlRecurrenceType.olRecursWeekly;
                        if (mask != 0) { pattern.DayOfWeekMask = mask; }
                        break;
                }
                if (nth)
                {
                    pattern.DayOfWeekMask = mask;
                    pattern.Instance = position < 0 ? 5 : position;
                }
                pattern.Interval = Math.Max(1, Number("INTERVAL", 1));
                if (Part("COUNT") != null) { pattern.Occurrences = Number("COUNT", 1); }
                else if (Part("UNTIL") != null) { pattern.PatternEndDate = ParseTime(Part("UNTIL"), null, out _); }
                else { pattern.NoEndDate = true; }
            }

            /// <summary>The minutes before the start of a TRIGGER such as -PT15M; a trigger at the start is 0.</summary>
            private static bool TryMinutesBefore(string trigger, out int minutes)
            {
                minutes = 0;
                string value = trigger.Trim().ToUpperInvariant();
                if (!value.StartsWith("-P")) { return value == "PT0S" || value == "PT0M" || value == "P0D"; }
                try
                {
                    minutes = (int)System.Xml.XmlConvert.ToTimeSpan(value.Substring(1)).TotalMinutes;
                    return true;
                }
                catch (FormatException) { return false; }
            }

            private static string Utc(DateTime local) =>
                ToUtc(local).ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);

            private static DateTime ToUtc(DateTime local)
            {
                try { return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), TimeZoneInfo.Local); }
                catch (ArgumentException) { return local; }
            }

            private static DateTime Time(ContentLine line) => ParseTime(line.Value, line.Parameter("TZID"), out _);

            /// <summary>A DATE or DATE-TIME value as local time: UTC ("Z") and zoned (TZID) values are converted, floating ones kept.</summary>
            private static DateTime ParseTime(string value, string zone, out bool dateOnly)
            {
                string text = value.Trim();
                dateOnly = text.Length == 8;
                if (dateOnly) { return DateTime.ParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture); }
                bool utc = text.EndsWith("Z", StringComparison.OrdinalIgnoreCase);
                DateTime time = DateTime.ParseExact(text.TrimEnd('Z', 'z'), "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
                if (utc) { return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(time, TimeZoneInfo.Local), DateTimeKind.Unspecified); }
                if (zone != null)
                {
                    try
                    {
                        var source = TimeZoneInfo.FindSystemTimeZoneById(zone);
                        return DateTime.SpecifyKind(TimeZoneInfo.ConvertTime(time, source, TimeZoneInfo.Local), DateTimeKind.Unspecified);
                    }
                    catch (Exception e) when (e is TimeZoneNotFoundException || e is InvalidTimeZoneException || e is ArgumentException) { }
                }
                return time;
            }
        }
    }
}
