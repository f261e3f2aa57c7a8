/*
 * Holds shared values for the sync managers: Outlook's default date, the short date format, the
 * settings file name, website relation names, and Google contact relation and protocol prefixes
 * and names.
 */
using System;
using System.Collections.Generic;
using Google.GData.Extensions;

namespace OutlookGmailSync.Managers
{
    #region Constants
    public static class Constants
    {
        public static DateTime OutlookDefaultTime = new DateTime(4501, 01, 01);
        public static string ShortDateFormat = "yyyy-MM-dd";
        public static string SettingsFileName = "lastModificationDatetime.dat";
        /// <summary>
        /// Static fields initialize in textual order, so this line must stay below ShortDateFormat.
        /// Moved above it, the format would still be null and ToString would use the general
        /// pattern.
        /// </summary>
        public static string MinDateInShortFormat = DateTime.MinValue.ToString(ShortDateFormat);
        public static List<string> DefaultWebSiteRelations = new List<string> { "profile", "blog", "home-page", "work", "other" };
        /// <summary>
        /// Keeps the URI up to and including the '#' and drops the trailing "other". The protocol
        /// line below does the same with "AIM".
        /// </summary>
        public static string RelationMainPart = "http://schemas.google.com/g/2005#other".Substring(0, "http://schemas.google.com/g/2005#other".IndexOf('#') + 1);
        public static string ProtocolMainPart = "http://schemas.google.com/g/2005#AIM".Substring(0, "http://schemas.google.com/g/2005#AIM".IndexOf('#') + 1);
        /// <summary>
        /// Each public field of ContactsRelationships is read and cut down to the text after its
        /// first '#'. For a value without '#', IndexOf returns -1, so Substring(0) keeps the whole
        /// value.
        /// </summary>
        public static List<string> GmailRelationNames = Utility.GetPropertyValues(typeof(ContactsRelationships), (x) =>
        {
            var s = x.GetValue(typeof(ContactsProtocols)).ToString();
            return s.Substring(s.IndexOf("#") + 1);
        });
        public static List<string> GmailProtocolNames = Utility.GetPropertyValues(typeof(ContactsProtocols), (x) =>
        {
            var s = x.GetValue(typeof(ContactsProtocols)).ToString();
            return s.Substring(s.IndexOf("#") + 1);
        });

    }
    #endregion Constants


}
