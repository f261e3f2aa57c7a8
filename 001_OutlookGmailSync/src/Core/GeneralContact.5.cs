/*
 * Copies a merged contact's values onto one of four target objects: a Google Contacts (GData)
 * Contact, a People API Person, an Outlook interop ContactItem or a Redemption RDOContactItem. It
 * also downloads a contact's Google photo. UpdateContact clears the shared RDOPropsToUpdate
 * collection and runs the name, email, category, address and phone updates, then UpdateOther.
 * UpdateOther fills that collection for Redemption items, and UpdateContact writes the whole
 * collection to the item in one SetProps call. For the other target types, UpdateOther assigns its
 * fields directly to the object.
 */
using Google.Apis.PeopleService.v1.Data;
using Google.Contacts;
using Google.GData.Contacts;
using Google.GData.Extensions;
using Microsoft.Office.Interop.Outlook;
using OutlookGmailSync.Interfaces;
using OutlookGmailSync.Managers;
using OutlookGmailSync.Wrappers;
using Redemption;
using Shared.Core;
using Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

using static OutlookGmailSync.Managers.Constants;
using Relation = Google.Apis.PeopleService.v1.Data.Relation;
using Event = Google.Apis.PeopleService.v1.Data.Event;
using Organization = Google.Apis.PeopleService.v1.Data.Organization;

namespace OutlookGmailSync.Core
{
    public partial class GeneralContact : SyncObject, IGeneralItem
    {
        /// <summary>
        /// Returns the URL of the first photo whose metadata marks it primary and which is not
        /// flagged as a default placeholder, or null when no photo matches.
        /// </summary>
        public String GetPersonPhotoUrl(IList<Photo> photos)
        {
            // A null list means the person has no photos. An empty list also ends with null,
            // through FirstOrDefault.
            if (photos == null)
                return null;

            // A missing Primary or Default__ flag counts as false, so an unflagged photo is never
            // chosen.
            return photos.Where(x => x.Metadata.Primary.GetValueOrDefault() && !x.Default__.GetValueOrDefault()).FirstOrDefault()?.Url;
        }

        /// <summary>
        /// Loads the Google photo into Picture and sets IsAllowedToSyncPicture from the outcome.
        /// For a Person, PictureHash is read as the photo URL.
        /// </summary>
        public void DownloadPicture()
        {
            // The three guards return before the try block, so none of them changes
            // IsAllowedToSyncPicture or writes a log entry.
            if (!MergeRulesManager.SyncPictures)
                return;

            if (!(OriginalContact is Person))
                return;

            // An already loaded Picture is kept, and a missing URL means there is nothing to
            // download.
            if (Picture != null || String.IsNullOrEmpty(PictureHash))
                return;

            Image res = null;
            try
            {
                String fullUrl = PictureHash;
                
                // The size markers are cut with LeftTill in a fixed order ("s100/", then "?sz=",
                // then "=s"), each working on the result of the one before. The original URL stays
                // in fullUrl as a fallback.
                String urlPart = fullUrl;
                if (urlPart.Contains("s100/"))
                    urlPart = urlPart.LeftTill("s100/");
                if (urlPart.Contains("?sz="))
                    urlPart = urlPart.LeftTill("?sz=");
                if (urlPart.Contains("=s"))
                    urlPart = urlPart.LeftTill("=s");

                var un = "unknown";
                // When the trimmed URL passes the check, it is used and PictureType takes the type
                // the check wrote into un. Otherwise un is ignored and the untrimmed URL is
                // requested.
                if (Utility.IsValidPictureUrl(urlPart, ref un))
                {
                    PictureUri = new Uri(urlPart);
                    PictureType = un;
                }
                else
                    PictureUri = new Uri(fullUrl);

                // The stream download and decode are wrapped in Retry.Do with 5. An exception
                // escaping from here, or from building the Uri above, is caught and leaves res
                // null.
                res = Retry.Do(()=>Image.FromStream(Utility.SaveImageInStream(PictureUri)),5);
            }
            catch (System.Exception)
            { }
            finally
            {
                // Runs on both success and failure. A null res blocks picture sync for this
                // contact and logs the contact's display name.
                if (res != null)
                {
                    Picture = res;
                    IsAllowedToSyncPicture = true;
                }
                else
                {
                    IsAllowedToSyncPicture = false;
                    ExceptionAgregator.AddLogEvent($"-   Get Google Contact Photo FAILDED: {DisplayName}.", true);
                }
                res = null;
            }
        }

        /// <summary>
        /// Writes the fields that UpdateContact does not cover elsewhere (notes, nickname, FileAs,
        /// spouse, children, dates, company, web pages, IMs), choosing the branch by the runtime
        /// type of cont. OriginalContact is set to cont first, whatever the type.
        /// </summary>
        private void UpdateOther<T>(T cont)
        {
            OriginalContact = cont;

            if (cont is Contact)
            {
                var c = cont as Contact;

                // Rebuilds ExtendedProperties without the entries whose value is empty, keeping
                // the order of the rest.
                var toRem = c.ExtendedProperties.Where(x => !String.IsNullOrEmpty(x.Value)).ToArray();
                c.ExtendedProperties.Clear();
                foreach (var item in toRem)
                {
                    c.ExtendedProperties.Add(item);
                }

                c.Content = Notes;

                c.ContactEntry.Nickname = Nickname;
                // FileAs is written only when the merge rules enable it. Otherwise the target's
                // existing value stays.
                if (MergeRulesManager.SyncContactsFileAsField)
                    c.ContactEntry.FileAs = FileAs.Value;

                // The spouse relation is replaced and not edited: the first "spouse" entry is
                // removed and a new one is added with Spouse, even when Spouse is empty.
                foreach (var sp in new List<Tuple<String, String>> { Tuple.Create("spouse", Spouse) })
                {
                    var s = c.ContactEntry.Relations.FirstOrDefault(x => x.Rel == sp.Item1);
                    if (s != null)
                        c.ContactEntry.Relations.Remove(s);
                    c.ContactEntry.Relations.Add(new Google.GData.Contacts.Relation { Rel = sp.Item1, Value = sp.Item2 });
                }
                // All child relations are removed before Children is added back. Otherwise,
                // repeated updates would duplicate children.
                c.ContactEntry.Relations.Where(x => x != null && x.Rel == "child").ToList().ForEach(x => c.ContactEntry.Relations.Remove(x));
                Children.ForEach(x => c.ContactEntry.Relations.Add(new Google.GData.Contacts.Relation { Rel = "child", Value = x }));

                if (c.ContactEntry.UserDefinedFields != null)
                {
                    // The fields are copied to a list before Clear, so only entries with a
                    // non-empty key are added back.
                    var tmpUserFields = c.ContactEntry.UserDefinedFields.ToList();
                    c.ContactEntry.UserDefinedFields.Clear();
                    foreach (var item in tmpUserFields)
                    {
                        if (!String.IsNullOrEmpty(item.Key))
                            c.ContactEntry.UserDefinedFields.Add(item);
                    }
                }

                if (MergeRulesManager.SyncBirthdays && !HasBadFormattedAnniversary)
                {
                    // The existing anniversary event is removed first and then reused or created.
                    // It is added back only when Anniversary is a valid date, so an invalid date
                    // leaves the contact with no anniversary event.
                    var anniv = c.ContactEntry.Events.FirstOrDefault(x => x.Relation != null && x.Relation.ToLower() == "anniversary");
                    if (anniv != null)
                        c.ContactEntry.Events.Remove(anniv);
                    if (anniv == null)
                        anniv = new Google.GData.Contacts.Event { Relation = "anniversary" };
                    if (anniv.When == null)
                        anniv.When = new When { AllDay = true };
                    anniv.When.StartTime = Anniversary;
                    if (Anniversary.IsValidDateTime())
                        c.ContactEntry.Events.Add(anniv);
                }

                if (MergeRulesManager.SyncBirthdays && !HasBadFormattedBirthday)
                {
                    // A minimum date clears the birthday. Any other date is stored as text in
                    // ShortDateFormat.
                    c.ContactEntry.Birthday = Birthday.IsMinDateTime() ? null : Birthday.ToString(ShortDateFormat);
                }

                // The organization recorded earlier for this contact is replaced by a new entry
                // holding Company and JobTitle, inserted at position 0 so it comes first.
                if (GoogleOrganization != null && c.Organizations.Contains(GoogleOrganization))
                    c.Organizations.Remove(GoogleOrganization);
                c.Organizations.Insert(0, new Google.GData.Extensions.Organization
                {
                    Name = Company,
                    Title = JobTitle,
                    Rel = "http://schemas.google.com/g/2005#other"
                });

                // The website list is rebuilt from Web. Entries with an empty address are skipped.
                c.ContactEntry.Websites.Clear();
                foreach (var item in Web)
                {
                    if (!String.IsNullOrEmpty(item.Address))
                    {
                        // The Outlook type names are changed to Google's in place on the Web item
                        // itself, so later readers of Web see the Google names.
                        if (item.Type.ToLower().Equals("outlook-work"))
                            item.Type = "work";
                        else if (item.Type.ToLower().Equals("outlook-home-page"))
                            item.Type = "home-page";

                        // A type found in DefaultWebSiteRelations is stored as Rel. Any other type
                        // becomes a free-text Label.
                        if (DefaultWebSiteRelations.Contains(item.Type.ToLower()))
                            c.ContactEntry.Websites.Add(new Website { Href = item.Address, Rel = item.Type });
                        else
                            c.ContactEntry.Websites.Add(new Website { Href = item.Address, Label = item.Type });
                    }
                }

                c.IMs.Clear();
                foreach (var item in IMs)
                {
                    if (!String.IsNullOrEmpty(item.Address))
                    {
                        c.IMs.Add(new IMAddress
                        {
                            Address = item.Address,
                            Protocol = GmailProtocolNames.Contains(item.Type) ? $"{ProtocolMainPart}" + item.Type : item.Type,
                            Rel = "http://schemas.google.com/g/2005#other"
                        });
                    }
                }
            }
            else if (cont is Person)
            {
                var p = cont as Person;

                // Biographies and nicknames are replaced by single-entry lists, which drops any
                // other entries the person had.
                p.Biographies = new List<Biography>() { new Biography { Value = Notes } };
                p.Nicknames = new List<Nickname> { new Nickname { Value = Nickname } };
                if (MergeRulesManager.SyncContactsFileAsField)
                    p.FileAses = new List<FileAs>() { new FileAs { Value = FileAs.Value } };

                foreach (var sp in new List<Tuple<String, String>> { Tuple.Create("spouse", Spouse) })
                {
                    // Relations is created here when null. This is why the child removal below can
                    // use it without a null check.
                    if (p.Relations != null)
                    {
                        var s = p.Relations.FirstOrDefault(x => x.Type == "spouse");
                        if (s != null)
                            p.Relations.Remove(s);
                    }
                    else
                        p.Relations = new List<Relation>();
                    p.Relations.Add(new Relation { Type = sp.Item1, Person = sp.Item2 });
                }
                p.Relations.Where(x => x != null && x.Type == "child").ToList().ForEach(x => p.Relations.Remove(x));
                Children.ForEach(x => p.Relations.Add(new Relation { Type = "child", Person = x }));

                if (MergeRulesManager.SyncBirthdays && !HasBadFormattedAnniversary)
                {
                    if (p.Events == null)
                        p.Events = new List<Event>();
                    // The existing anniversary is removed and rebuilt. It is added back only for a
                    // valid date, so an invalid date removes it.
                    var rala = p.Events.FirstOrDefault(x => x.Type != null && x.Type.ToLower() == "anniversary");
                    if (rala != null)
                        p.Events.Remove(rala);
                    else
                        rala = new Event { Type = "anniversary" };
                    if (Anniversary.IsValidDateTime())
                    {
                        rala.Date = new Google.Apis.PeopleService.v1.Data.Date();
                        rala.Date.Day = Anniversary.Date.Day;
                        rala.Date.Month = Anniversary.Date.Month;
                        // A year equal to OutlookDefaultTime's year is sent as 0, which the People
                        // API treats as a date without a year. For example, Outlook's default year
                        // with day 5, month 3 gives Day 5, Month 3, Year 0.
                        rala.Date.Year = Anniversary.Date.Year != OutlookDefaultTime.Year ? Anniversary.Date.Year : 0;
                        p.Events.Add(rala);
                    }
                }
                // SkipBirthdayUpdate keeps the person's birthdays as they are. A date that is
                // neither valid nor the minimum also leaves them unchanged.
                if (MergeRulesManager.SyncBirthdays && !HasBadFormattedBirthday && !SkipBirthdayUpdate)
                {
                    if (Birthday.IsValidDateTime())
                    {
                        p.Birthdays = new List<Birthday>();
                        var bdday = new Birthday
                        {
                            Date = new Google.Apis.PeopleService.v1.Data.Date
                            {
                                Day = Birthday.Date.Day,
                                Month = Birthday.Date.Month,
                                Year = Birthday.Date.Year != OutlookDefaultTime.Year ? Birthday.Date.Year : 0
                            }
                        };
                        p.Birthdays.Add(bdday);
                    }
                    else if (Birthday.IsMinDateTime())
                    {
                        // A minimum birthday clears all birthdays on the person.
                        p.Birthdays = null;
                    }
                }

                // Unlike the GData branch, the new organization is appended to the list, not
                // inserted first.
                if (PeolpeOrganization != null && p.Organizations != null && p.Organizations.Contains(PeolpeOrganization))
                    p.Organizations.Remove(PeolpeOrganization);
                if (p.Organizations == null)
                    p.Organizations = new List<Organization>();
                var norg = new Organization
                {
                    Name = Company,
                    Title = JobTitle
                };
                p.Organizations.Add(norg);

                // Web types are passed through without the outlook-* renaming done for GData.
                p.Urls = new List<Google.Apis.PeopleService.v1.Data.Url>();
                foreach (var item in Web)
                {
                    if (!String.IsNullOrEmpty(item.Address))
                    {
                        p.Urls.Add(new Google.Apis.PeopleService.v1.Data.Url { Value = item.Address, Type = item.Type });
                    }
                }

                // Every IM is copied, including ones with an empty address. The GData branch skips
                // those.
                p.ImClients = new List<ImClient>();
                foreach (var item in IMs)
                {
                    p.ImClients.Add(new ImClient() { Protocol = item.Type, Username = item.Address });
                }
            }
            else if (cont is ContactItem)
            {
                var c1 = cont as ContactItem;
                // Outlook interop items take the values as direct property assignments, saved by
                // whatever code owns the item.
                c1.NickName = Nickname;
                c1.CompanyName = Company;
                c1.JobTitle = JobTitle;
                if (MergeRulesManager.SyncContactsFileAsField)
                    c1.FileAs = FileAs.Value;
                c1.Body = Notes;
                c1.Spouse = Spouse;
                // Children are stored as one semicolon-separated string. For example, ["Ann",
                // "Bo"] becomes "Ann;Bo".
                c1.Children = String.Join(";", Children);
                if (MergeRulesManager.SyncBirthdays && !HasBadFormattedAnniversary)
                    c1.Anniversary = Anniversary.IsMinDateTime() ? OutlookDefaultTime : Anniversary;
                if (MergeRulesManager.SyncBirthdays && !HasBadFormattedBirthday)
                    c1.Birthday = Birthday.IsMinDateTime() ? OutlookDefaultTime : Birthday;
                c1.IMAddress = OutlookIM;
                c1.WebPage = HomePageBusiness;
            }
            else if (cont is RDOContactItem)
            {
                // The item is used through dynamic only to set Anniversary and Birthday to null.
                // All other values go into RDOPropsToUpdate and are written later by
                // UpdateContact.
                dynamic cItem = cont;
                RDOPropsToUpdate.Add("http://schemas.microsoft.com/mapi/proptag/0x3A4F001F", Nickname);
                RDOPropsToUpdate.Add("http://schemas.microsoft.com/mapi/proptag/0x3A16001F", Company);
                RDOPropsToUpdate.Add("http://schemas.microsoft.com/mapi/proptag/0x3A17001F", JobTitle);
                if (MergeRulesManager.SyncContactsFileAsField)
                    RDOPropsToUpdate.Add("urn:schemas:contacts:fileas", FileAs.Value);
                RDOPropsToUpdate.Add("Body", Notes);
                RDOPropsToUpdate.Add("http://schemas.microsoft.com/mapi/proptag/0x3A48001F", Spouse);
                if (MergeRulesManager.SyncBirthdays && !HasBadFormattedAnniversary)
                {
                    if (Anniversary.IsMinDateTime())
                        cItem.Anniversary = null;
                    else
                    {
                        // Each date is stored twice: under the schema name after HrLocalToGMT
                        // conversion, and under the named MAPI property as the unconverted value.
                        RDOPropsToUpdate.Add("urn:schemas:contacts:weddinganniversary", Wrappers.RedemptionWrapper.Utils.HrLocalToGMT(Anniversary));
                        RDOPropsToUpdate.Add("http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/80DF0040", Anniversary);
                    }
                }
                if (MergeRulesManager.SyncBirthdays && !HasBadFormattedBirthday)
                {
                    if (Birthday.IsMinDateTime())
                        cItem.Birthday = null;
                    else
                    {
                        RDOPropsToUpdate.Add("urn:schemas:contacts:bday", Wrappers.RedemptionWrapper.Utils.HrLocalToGMT(Birthday));
                        RDOPropsToUpdate.Add("http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/80DE0040", Birthday);
                    }
                }
                RDOPropsToUpdate.Add("http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/8062001F", OutlookIM);
                RDOPropsToUpdate.Add("http://schemas.microsoft.com/mapi/proptag/0x3A51001F", HomePageBusiness);
            }
        }

        /// <summary>
        /// Applies all merged values to contact. getGroup is passed only to UpdateCategories.
        /// </summary>
        public void UpdateContact(Object contact, Func<String, String, GroupDepot> getGroup)
        {
            // Clears the property set shared with UpdateOther, so values from an earlier contact
            // are never written to this one.
            RDOPropsToUpdate.Clear();

            UpdateName(contact);
            UpdateEmail(contact);
            UpdateCategories(contact, getGroup);
            UpdateAddress(contact);
            // BypassPhoneType chooses which phone writer runs. Exactly one of the two runs.
            if (MergeRulesManager.BypassPhoneType)
                UpdatePhoneBypassType(contact);
            else
                UpdatePhone(contact);
            // UpdateOther must run after the other updates and before SetProps, because it fills
            // RDOPropsToUpdate for Redemption items.
            UpdateOther(contact);

            if (contact is RDOContactItem && RDOPropsToUpdate.Count > 0)
            {
                var cont = contact as RDOContactItem;
                // Keys and Values are passed as two parallel arrays and must stay in matching
                // order. If no property was queued, the whole block is skipped, including the
                // assignments below.
                cont.SetProps(RDOPropsToUpdate.Keys.ToArray(), RDOPropsToUpdate.Values.ToArray());

                cont.FirstName = NameFirst;
                // Email slots 1 to 3 take the first three addresses through
                // GetVerifyedEmailAddress. Any slot without an address gets the result for null.
                cont.Email1Address = GetVerifyedEmailAddress(EmailsWithRelations.Count > 0 ? EmailsWithRelations[0].Address : null);
                cont.Email2Address = GetVerifyedEmailAddress(EmailsWithRelations.Count > 1 ? EmailsWithRelations[1].Address : null);
                cont.Email3Address = GetVerifyedEmailAddress(EmailsWithRelations.Count > 2 ? EmailsWithRelations[2].Address : null);

                // For each of the home, business and other addresses, only the first non-empty
                // part is assigned its own current value, in the order street, post office box,
                // city, state, postal code, country. The other parts are not touched.
                if (!String.IsNullOrEmpty(cont.HomeAddressStreet))
                    cont.HomeAddressStreet = cont.HomeAddressStreet;
                else if (!String.IsNullOrEmpty(cont.HomeAddressPostOfficeBox))
                    cont.HomeAddressPostOfficeBox = cont.HomeAddressPostOfficeBox;
                else if (!String.IsNullOrEmpty(cont.HomeAddressCity))
                    cont.HomeAddressCity = cont.HomeAddressCity;
                else if (!String.IsNullOrEmpty(cont.HomeAddressState))
                    cont.HomeAddressState = cont.HomeAddressState;
                else if (!String.IsNullOrEmpty(cont.HomeAddressPostalCode))
                    cont.HomeAddressPostalCode = cont.HomeAddressPostalCode;
                else if (!String.IsNullOrEmpty(cont.HomeAddressCountry))
                    cont.HomeAddressCountry = cont.HomeAddressCountry;

                if (!String.IsNullOrEmpty(cont.BusinessAddressStreet))
                    cont.BusinessAddressStreet = cont.BusinessAddressStreet;
                else if (!String.IsNullOrEmpty(cont.BusinessAddressPostOfficeBox))
                    cont.BusinessAddressPostOfficeBox = cont.BusinessAddressPostOfficeBox;
                else if (!String.IsNullOrEmpty(cont.BusinessAddressCity))
                    cont.BusinessAddressCity = cont.BusinessAddressCity;
                else if (!String.IsNullOrEmpty(cont.BusinessAddressState))
                    cont.BusinessAddressState = cont.BusinessAddressState;
                else if (!String.IsNullOrEmpty(cont.BusinessAddressPostalCode))
                    cont.BusinessAddressPostalCode = cont.BusinessAddressPostalCode;
                else if (!String.IsNullOrEmpty(cont.BusinessAddressCountry))
                    cont.BusinessAddressCountry = cont.BusinessAddressCountry;

                if (!String.IsNullOrEmpty(cont.OtherAddressStreet))
                    cont.OtherAddressStreet = cont.OtherAddressStreet;
                else if (!String.IsNullOrEmpty(cont.OtherAddressPostOfficeBox))
                    cont.OtherAddressPostOfficeBox = cont.OtherAddressPostOfficeBox;
                else if (!String.IsNullOrEmpty(cont.OtherAddressCity))
                    cont.OtherAddressCity = cont.OtherAddressCity;
                else if (!String.IsNullOrEmpty(cont.OtherAddressState))
                    cont.OtherAddressState = cont.OtherAddressState;
                else if (!String.IsNullOrEmpty(cont.OtherAddressPostalCode))
                    cont.OtherAddressPostalCode = cont.OtherAddressPostalCode;
                else if (!String.IsNullOrEmpty(cont.OtherAddressCountry))
                    cont.OtherAddressCountry = cont.OtherAddressCountry;

                // Children is assigned here as a semicolon-joined string, in the same format the
                // interop branch uses.
                cont.Children = String.Join(";", Children);
            }
        }
    }
}
