/*
 * Holds shared static settings for the sync: Outlook's empty-date value, a date format, the
 * settings file name, and lists of Google contact relation and protocol names without their schema
 * prefix.
 */
namespace OutlookGmailSync.Managers
{
  using System;
  using System.Collections.Generic;
  using Google.GData.Extensions;

  public static class Constants
  {
      public static DateTime OutlookDefaultTime = new DateTime(4501, 01, 01);
      public static string  ShortDateFormat     = "yyyy-MM-dd";
      public static string  SettingsFileName    = "lastModificationDatetime.dat";
      /// <summary>
      /// Static initializers run in textual order, so this relies on ShortDateFormat being set
      /// above; moved higher, it would format with null and give the general pattern.
      /// </summary>
      public static string  MinDateInShortFormat= DateTime.MinValue.ToString(ShortDateFormat);
      public static List<string> DefaultWebSiteRelations = new List<string> {"profile", "blog", "home-page", "work", "other"};
      public static string RelationMainPart = "http://schemas.google.com/g/2005#other".Substring(0, "http://schemas.google.com/g/2005#other".IndexOf('#') + 1); // http://schemas.google.com/g/2005#
      public static string ProtocolMainPart = "http://schemas.google.com/g/2005#AIM".Substring(0, "http://schemas.google.com/g/2005#AIM".IndexOf('#') + 1); // http://schemas.google.com/g/2005#
      /// <summary>
      /// Each value keeps only the text after its first '#', e.g. "...2005#other" becomes "other";
      /// without '#', IndexOf gives -1, so the whole string stays.
      /// </summary>
      public static List<string> GmailRelationNames = Utility.GetPropertyValues(typeof(ContactsRelationships), x =>
                                                          {
                                                              string value = x.GetValue(typeof(ContactsProtocols)).ToString();
                                                              return value.Substring(value.IndexOf("#") + 1);
                                                          });
      public static List<string> GmailProtocolNames = Utility.GetPropertyValues(typeof(ContactsProtocols), x =>
                                                          {
                                                              string value = x.GetValue(typeof(ContactsProtocols)).ToString();
                                                              return value.Substring(value.IndexOf("#") + 1);
                                                          });
  }
}
