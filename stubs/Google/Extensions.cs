// Stand-in for Google's GData .NET client (see the README); not the real library. Google.GData.Extensions:
// the plain values that contacts and events hold (names, addresses, times, reminders, recurrence) and the
// relation and IM protocol values a contact's fields use. The stand-in store keeps these as they are.
using System;

namespace Google.GData.Extensions
{
    public class Name
    {
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string NamePrefix { get; set; }
        public string NameSuffix { get; set; }
        public string AdditionalName { get; set; }
        public string FullName { get; set; }
    }

    public class EMail
    {
        public string Address { get; set; }
        public string Rel { get; set; }
        public string Label { get; set; }
    }

    public class IMAddress
    {
        public string Address { get; set; }
        /// <summary>One of <see cref="ContactsProtocols"/>, or a name of the user's own.</summary>
        public string Protocol { get; set; }
        public string Rel { get; set; }
    }

    public class PhoneNumber
    {
        public string Value { get; set; }
        public string Rel { get; set; }
        public string Label { get; set; }
    }

    public class StructuredPostalAddress
    {
        public string Street { get; set; }
        public string Pobox { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string Postcode { get; set; }
        public string Country { get; set; }
        public string Rel { get; set; }
    }

    public class Organization
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Rel { get; set; }
    }

    /// <summary>A time span: wall times in the calendar's time zone; an all-day span gives dates only.</summary>
    public class When
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool AllDay { get; set; }
    }

    public class Where
    {
        public string ValueString { get; set; }
    }

    public class Reminder
    {
        public enum ReminderMethod
        {
            none,
            alert,
        }

        public int Minutes { get; set; }
        public ReminderMethod Method { get; set; }
    }

    /// <summary>A series' rule as iCalendar text (DTSTART, DTEND and RRULE lines).</summary>
    public class Recurrence
    {
        public string Value { get; set; }
    }

    /// <summary>The series that a changed instance belongs to.</summary>
    public class OriginalEvent
    {
        /// <summary>The series' event id (the last part of its entry id).</summary>
        public string IdOriginal { get; set; }
    }

    /// <summary>The relation (rel) values of a contact's e-mails, phones and addresses.</summary>
    public static class ContactsRelationships
    {
        public const string Home = "http://schemas.google.com/g/2005#home";
        public const string Work = "http://schemas.google.com/g/2005#work";
        public const string Other = "http://schemas.google.com/g/2005#other";
        public const string Mobile = "http://schemas.google.com/g/2005#mobile";
        public const string WorkFax = "http://schemas.google.com/g/2005#work_fax";
        public const string HomeFax = "http://schemas.google.com/g/2005#home_fax";
        public const string OtherFax = "http://schemas.google.com/g/2005#other_fax";
        public const string Pager = "http://schemas.google.com/g/2005#pager";
        public const string Assistant = "http://schemas.google.com/g/2005#assistant";
        public const string Callback = "http://schemas.google.com/g/2005#callback";
        public const string Car = "http://schemas.google.com/g/2005#car";
        public const string CompanyMain = "http://schemas.google.com/g/2005#company_main";
        public const string Isdn = "http://schemas.google.com/g/2005#isdn";
        public const string Main = "http://schemas.google.com/g/2005#main";
        public const string Radio = "http://schemas.google.com/g/2005#radio";
        public const string Telex = "http://schemas.google.com/g/2005#telex";
        public const string TtyTdd = "http://schemas.google.com/g/2005#tty_tdd";
    }

    /// <summary>The IM protocols Google names; any other protocol is kept as the user wrote it.</summary>
    public static class ContactsProtocols
    {
        public const string Aim = "http://schemas.google.com/g/2005#AIM";
        public const string Msn = "http://schemas.google.com/g/2005#MSN";
        public const string Yahoo = "http://schemas.google.com/g/2005#YAHOO";
        public const string Skype = "http://schemas.google.com/g/2005#SKYPE";
        public const string QQ = "http://schemas.google.com/g/2005#QQ";
        public const string GoogleTalk = "http://schemas.google.com/g/2005#GOOGLE_TALK";
        public const string Icq = "http://schemas.google.com/g/2005#ICQ";
        public const string Jabber = "http://schemas.google.com/g/2005#JABBER";
    }
}
