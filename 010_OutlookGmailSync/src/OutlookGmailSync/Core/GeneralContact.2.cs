/*
 * Holds one contact in a neutral shape so that a Google Contacts entry and an Outlook ContactItem
 * can be read, compared, matched and merged field by field. Each constructor first resets every
 * field to empty defaults, then the Reflect steps copy names, emails, categories, addresses,
 * phones and the remaining fields from the source object. UpdateContact runs the matching Update
 * steps in the same order to write the neutral values back into either kind of object. Matching
 * goes through GetCompareInfo scores and AddRelations, which pairs the contacts of two lists by
 * best score. MergeWithContact and Equals walk the same field list through ActWithAllProperties,
 * and both read the MergeRulesManager switches for pictures and categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Google.Contacts;
using System.IO;
using Microsoft.Office.Interop.Outlook;
using Google.GData.Extensions;
using Google.GData.Contacts;
using System.Security.Cryptography;
using System.Threading;
using OutlookGmailSync.Managers;
using System.ComponentModel;
using Shared.Managers;
using Shared.Core;
using System.Reflection;
using Shared;
using Constants = OutlookGmailSync.Managers.Constants;
using LogManager = OutlookGmailSync.Managers.LogManager;

namespace OutlookGmailSync.Core
{
    // http://code.google.com/intl/en-EN/apis/contacts/docs/3.0/developers_guide_dotnet.html

    public class GeneralContact
    {
        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Set by the constructor to Gmail or Outlook. The merge code also treats Imported as the
        /// Outlook side, and equal Type values make ActWithAllProperties compare picture hashes
        /// directly instead of against their remembered hashes.
        /// </summary>
        public Shared.Constants.ContactType Type { get; set; }
        /// <summary>
        /// Points at the source object that was last read or written. ReflectOther and UpdateOther
        /// both assign it, so after UpdateContact it refers to the object just written rather than
        /// the one the contact was built from.
        /// </summary>
        public object OriginalContact { get; set; }

        private string mID = string.Empty;
        /// <summary>
        /// Every "/base/" segment of an assigned id is replaced by "/full/", so ".../base/123" is
        /// stored as ".../full/123". The setter calls Replace on the value, so it must not be given
        /// null; this is why the Gmail path assigns Contact.Id through ?? String.Empty.
        /// </summary>
        public string ID { get { return mID; } set { mID = value.Replace("/base/", "/full/"); } }
        public string NamePrefix { get; set; }
        public string NameFirst { get; set; }
        public string NameMiddle { get; set; }
        public string NameLast { get; set; }
        public string NameSuffix { get; set; }
        /// <summary>
        /// InitializeProperties leaves this null, but both Reflect paths set it to at least an
        /// empty string, so after construction it is never null.
        /// </summary>
        public string NameFull { get; set; }
        /// <summary>
        /// Plain addresses used for matching in IsTheSameContact and GetCompareInfo and for
        /// comparison in Equals; the typed list below is what UpdateEmail writes back.
        /// </summary>
        public List<string> Emails { get; set; }
        public List<EmailItem> EmailsWithRelations { get; set; }
        /// <summary>
        /// Outlook category names with an empty GroupID, or Gmail group names paired with the group
        /// href that getGroup resolved.
        /// </summary>
        public List<CategoriesnGroups> Categories { get; set; }
        public GeneralAddress AddressHome { get; set; }
        public GeneralAddress AddressWork { get; set; }
        public GeneralAddress AddressOther { get; set; }
        public string PhoneMobile { get; set; }
        public string PhoneWork { get; set; }
        public string PhoneWork2 { get; set; }
        public string PhoneHome { get; set; }
        public string PhoneHome2 { get; set; }
        public string PhoneWorkFax { get; set; }
        public string PhoneHomeFax { get; set; }
        public string PhonePager { get; set; }
        public string PhoneCustom { get; set; }
        
        public string PhoneAssistant { get; set; }
        public string PhoneCallback { get; set; }
        public string PhoneCar { get; set; }
        public string PhoneCompanyMain { get; set; }
        public string PhoneISDN { get; set; }
        public string PhoneOtherFax { get; set; }
        public string PhoneMain { get; set; }
        public string PhoneRadio { get; set; }
        public string PhoneTelex { get; set; }
        public string PhoneTTY_TDD { get; set; }

        public Image Picture { get; set; }
        /// <summary>
        /// For Gmail this is the photo ETag, for Outlook the hash that Utility.CreateSHA512Hash
        /// computes from the image; null when there is no picture or picture sync is off.
        /// </summary>
        public string PictureHash { get; set; }
        /// <summary>
        /// Maps a contact ID to the picture hash recorded at the last merge. InitializeProperties
        /// does not set it, yet ActWithAllProperties and the merge read it whenever picture sync is
        /// on.
        /// </summary>
        public PicturesHashes PicturesOldHash { get; set; }
        /// <summary>
        /// Set by the merge when the chosen picture is not the one this instance already holds.
        /// </summary>
        public bool NeedUpdatePicture { get; set; }
        public DateTime LastModified { get; set; }
        public string Notes { get; set; }
        public DateTime Anniversary { get; set; }
        public string Nickname { get; set; }
        public string FileAs { get; set; }
        public DateTime CreationTime { get; set; }
        /// <summary>
        /// Kept as a string in the short date format; Constants.MinDateInShortFormat stands for "no
        /// birthday" on both read and write paths.
        /// </summary>
        public string Birthday { get; set; }
        public string Company { get; set; }
        public string JobTitle { get; set; }
        public List<IMItem> IMs { get; set; }
        public List<WebItem> Web { get; set; }
        /// <summary>
        /// The single Outlook IM address, or the IM entry typed "Outlook" on a Gmail contact;
        /// ReflectOther fills it from the IMs list after either source is read.
        /// </summary>
        public string OutlookIM { get; set; }
        /// <summary>
        /// The single Outlook web page, or the web entry typed "Outlook" on a Gmail contact, filled
        /// the same way as OutlookIM.
        /// </summary>
        public string OutlookWeb { get; set; }
        /// <summary>
        /// Uses NameFull unless it is null; otherwise it joins first and last name with a space
        /// only when the last name is non-empty. First "Ann" and last "" gives "Ann", while first
        /// "" and last "Lee" gives " Lee". Because both constructors leave NameFull non-null, the
        /// fallback only runs when a caller later sets NameFull to null.
        /// </summary>
        public string DisplayName
        {                                     
           get
           {
               string Name = NameFull;
               if (Name == null)
               {
                   Name = (NameFirst ?? "") + (String.IsNullOrEmpty(NameLast) ? "" : " ") + (NameLast ?? "");
               }

               return Name;
           }
        }
        /// <summary>
        /// Joins first and last name with one space, skipping null or empty parts, and lower-cases
        /// the result: "Ann" and "Lee" gives "ann lee", "Ann" and "" gives "ann", and two empty
        /// parts give an empty string.
        /// </summary>
        public string ShortName
        {
            get
            {
                var nameParts = new List<string>() { NameFirst, NameLast };
                return String.Join(" ", nameParts.Where(x => !String.IsNullOrEmpty(x)).ToArray()).ToLower();
            }
        }
        /// <summary>
        /// Holds the best-scoring contacts of the other list and their score as chosen by
        /// AddRelations.
        /// </summary>
        public GeneralContactRelation Relations { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// getPhoto opens the stream for a photo URI; getGroup resolves a group href to its name
        /// when called as (href, null) and a name to its href when called as (null, name).
        /// InitializeProperties must run first because the Reflect steps append to the lists it
        /// creates and call Reflect on the address objects it allocates.
        /// </summary>
        public GeneralContact(Contact contact, Func<Uri, Stream> getPhoto, Func<string, string, string> getGroup)
        {
            Type = Shared.Constants.ContactType.Gmail;
            InitializeProperties();

            ReflectName<Contact>(contact);
            ReflectEmail<Contact>(contact);
            ReflectCategories<Contact>(contact, getGroup);
            ReflectAddress<Contact>(contact);
            ReflectPhone<Contact>(contact);
            ReflectOther<Contact>(contact, getPhoto);
        }

        /// <summary>
        /// Both callbacks are null here: categories come from the item's Categories string and the
        /// picture from the item itself.
        /// </summary>
        public GeneralContact(ContactItem contact)
        {
            Type = Shared.Constants.ContactType.Outlook;
            InitializeProperties();

            ReflectName<ContactItem>(contact);
            ReflectEmail<ContactItem>(contact);
            ReflectCategories<ContactItem>(contact, null);
            ReflectAddress<ContactItem>(contact);
            ReflectPhone<ContactItem>(contact);
            ReflectOther<ContactItem>(contact, null);
        }

        /// <summary>
        /// Gives every string field an empty value and every list a fresh instance, so later
        /// comparisons see "" rather than null. NameFull, LastModified, CreationTime and
        /// PicturesOldHash are left for the Reflect steps or the caller.
        /// </summary>
        private void InitializeProperties()
        {
            NamePrefix = String.Empty;
            NameFirst = String.Empty;
            NameMiddle = String.Empty;
            NameLast = String.Empty;
            NameSuffix = String.Empty;

            AddressHome = new GeneralAddress();
            AddressWork = new GeneralAddress();
            AddressOther = new GeneralAddress();

            PhoneMobile = String.Empty;
            PhoneWork = String.Empty;
            PhoneHome = String.Empty;
            PhoneWorkFax = String.Empty;
            PhoneHomeFax = String.Empty;
            PhonePager = String.Empty;
            PhoneCustom = String.Empty;
            PhoneAssistant = String.Empty;
            PhoneCallback = String.Empty;
            PhoneCar = String.Empty;
            PhoneCompanyMain = String.Empty;
            PhoneISDN = String.Empty;
            PhoneOtherFax = String.Empty;
            PhoneMain = String.Empty;
            PhoneRadio = String.Empty;
            PhoneTelex = String.Empty;
            PhoneTTY_TDD = String.Empty;
            PhoneHome2 = String.Empty;
            PhoneWork2 = String.Empty;

            Company = String.Empty;
            JobTitle = String.Empty;
            Birthday = Constants.MinDateInShortFormat;//MinValue cause bug with clearing dat in the google contact
            Picture = null;
            PictureHash = null;
            NeedUpdatePicture = false;

            Emails = new List<String>();
            IMs = new List<IMItem>();
            Web = new List<WebItem>();

            OutlookWeb = String.Empty;
            OutlookIM = String.Empty;

            EmailsWithRelations = new List<EmailItem>();
            Relations = new GeneralContactRelation();

            Notes = String.Empty;
            Nickname = String.Empty;
            // DateTime.MinValue marks a missing anniversary; UpdateOther writes an anniversary to
            // either side only when it differs from this value and from
            // Constants.OutlookDefaultTime.
            Anniversary = DateTime.MinValue;
            Categories = new List<CategoriesnGroups>();
        }
        #endregion

        private void OnPropertyChanged(string info)
        {
            // The event is raised only when at least one handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #region Sync Operations
        #region Name
        /// <summary>
        /// Copies the five name parts and the full name, turning each null into an empty string. On
        /// Outlook the Title property serves as the name prefix.
        /// </summary>
        private void ReflectName<T>(T cont)
        {
            if (cont is Contact)
            {
                Contact contact = cont as Contact;

                // Modify structured name (still supports UnstructuredName)
                NameFirst = contact.Name.GivenName ?? String.Empty;
                NameLast = contact.Name.FamilyName ?? String.Empty;
                NamePrefix = contact.Name.NamePrefix ?? String.Empty;
                NameSuffix = contact.Name.NameSuffix ?? String.Empty;
                NameMiddle = contact.Name.AdditionalName ?? String.Empty;
                NameFull = contact.Name.FullName ?? String.Empty;
            }
            else if (cont is ContactItem)
            {
                ContactItem contact = cont as ContactItem;

                NameFirst = contact.FirstName ?? String.Empty;
                NameLast = contact.LastName ?? String.Empty;
                NamePrefix = contact.Title ?? String.Empty;
                NameSuffix = contact.Suffix ?? String.Empty;
                NameMiddle = contact.MiddleName ?? String.Empty;
                NameFull = contact.FullName ?? String.Empty;
            }
        }
        /// <summary>
        /// Writes the five name parts back. NameFull is written to neither side; on Gmail the whole
        /// Name object is replaced by a new one whose FullName is not set.
        /// </summary>
        private void UpdateName<T>(T cont)
        {
            if (cont is Contact)
            {
                Contact contact = cont as Contact;

                contact.Name = new Google.GData.Extensions.Name()
                {
                    GivenName = NameFirst,
                    FamilyName = NameLast,
                    NamePrefix = NamePrefix,
                    NameSuffix = NameSuffix,
                    AdditionalName = NameMiddle
                };
            }
            else if (cont is ContactItem)
            {
                ContactItem contact = cont as ContactItem;

                contact.FirstName = NameFirst;
                contact.LastName = NameLast;
                contact.Title = NamePrefix;
                contact.Suffix = NameSuffix;
                contact.MiddleName = NameMiddle;
            }
        }
        #endregion
        #region Email
        /// <summary>
        /// On Gmail, Emails takes every address and EmailsWithRelations takes every address with a
        /// type: its Rel when present, otherwise its Label, otherwise the "other" relation. On
        /// Outlook only the three fixed slots are read and empty slots are skipped.
        /// </summary>
        private void ReflectEmail<T>(T cont)
        {
            if (cont is Contact)
            {
                Contact contact = cont as Contact;

                // Emails is rebuilt here, while EmailsWithRelations is only appended to and relies
                // on the empty list created by InitializeProperties.
                Emails = new List<string>();
                foreach (var email in contact.Emails)
                {
                    Emails.Add(email.Address);
                }


                foreach (var email in contact.Emails)
                {
                    if (email.Rel != null)
                    {
                        EmailsWithRelations.Add(new EmailItem() { Address = email.Address, Type = email.Rel });
                    }
                    else if (!String.IsNullOrEmpty(email.Label))
                    {
                        EmailsWithRelations.Add(new EmailItem() { Address = email.Address, Type = email.Label });
                    }
                    else
                    {
                        EmailsWithRelations.Add(new EmailItem() { Address = email.Address, Type = "http://schemas.google.com/g/2005#other" });
                    }
                }
            }
            else if (cont is ContactItem)
            {
                ContactItem contact = cont as ContactItem;

                Emails = new List<string>();
                // Slot positions are not kept: an empty Email1 with "a@x" in Email2 yields a
                // one-item list, and UpdateEmail later writes that address into Email1.
                var all = new List<string>() { contact.Email1Address, contact.Email2Address, contact.Email3Address };
                foreach (var x in all)
                {
                    if (!String.IsNullOrEmpty(x))
                    {
                        Emails.Add(x);
                    }
                }

                var allEmails = new List<string>() { contact.Email1Address, contact.Email2Address, contact.Email3Address };
                foreach (var x in allEmails)
                {
                    if (!String.IsNullOrEmpty(x))
                    {
                        // An empty type is written to Gmail by UpdateEmail as the "other"
                        // relation, and the merge later copies Gmail's type onto an address found
                        // on both sides.
                        EmailsWithRelations.Add(new EmailItem() { Address = x, Type = "" });
                    }
                }
            }
        }
        /// <summary>
        /// On Gmail the address list is rebuilt from EmailsWithRelations; on Outlook the first
        /// three entries fill the three slots.
        /// </summary>
        private void UpdateEmail<T>(T cont)
        {
            if (cont is Contact)
            {
                Contact contact = cont as Contact;

                // Every existing address is removed first, so EmailsWithRelations must hold the
                // complete set that should remain on the Gmail entry.
                contact.Emails.Clear();
                foreach (var update in EmailsWithRelations)
                {
                    var email = new EMail() { Address = update.Address };

                    if (!String.IsNullOrEmpty(update.Type))
                    {
                        // A type containing Constants.RelationMainPart is sent as a relation; any
                        // other non-empty type, such as a custom label read back from Gmail, is
                        // sent as a free-text Label.
                        if (update.Type.Contains(Constants.RelationMainPart))
                        {
                            email.Rel = update.Type;
                        }
                        else
                        {
                            email.Label = update.Type;
                        }
                    }
                    else
                    {
                        email.Rel = "http://schemas.google.com/g/2005#other";
                    }

                    contact.Emails.Add(email);
                }
            }
            else if (cont is ContactItem)
            {
                ContactItem contact = cont as ContactItem;

                // Outlook holds three addresses. Entries past the third are not written, and slots
                // past Count are cleared.
                if (EmailsWithRelations.Count > 0)
                {
                    contact.Email1Address = EmailsWithRelations[0].Address;
                }
                else
                {
                    contact.Email1Address = String.Empty;
                }

                if (EmailsWithRelations.Count > 1)
                {
                    contact.Email2Address = EmailsWithRelations[1].Address;
                }
                else
                {
                    contact.Email2Address = String.Empty;
                }

                if (EmailsWithRelations.Count > 2)
                {
                    contact.Email3Address = EmailsWithRelations[2].Address;
                }
                else
                {
                    contact.Email3Address = String.Empty;
                }
            }
        }
        #endregion
        #region Categories
        /// <summary>
        /// On Gmail each membership href is resolved to a group name through getGroup(href, null);
        /// memberships with an empty name or href are skipped, and no categories are read when
        /// getGroup is null. On Outlook the Categories string is split into names.
        /// </summary>
        private void ReflectCategories<T>(T cont, Func<string, string, string> getGroup)
        {           
            if (cont is Contact)
            {
                Contact contact = cont as Contact;

                foreach (var membership in contact.GroupMembership)
                {
                    if (getGroup != null)
                    {
                        var name = getGroup(membership.HRef, null);
                        if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(membership.HRef)) // contains id
                        {
                            Categories.Add(new CategoriesnGroups() { Name = name, GroupID = membership.HRef });
                        }
                    }
                }
            }
            else if (cont is ContactItem)
            {
                ContactItem contact = cont as ContactItem;

                // http://msdn.microsoft.com/en-us/library/system.threading.thread.currentthread.currentculture.aspx
                // http://msdn.microsoft.com/ru-ru/library/system.globalization.culturetypes.aspx
                Thread.CurrentThread.CurrentCulture.ClearCachedData();
                // Only the first character of the culture's list separator is used as a split
                // token, next to ";" and ",". For example "Red; Blue,Green" splits into "Red", "
                // Blue" and "Green", which trimming turns into "Red", "Blue" and "Green".
                var defaultListSeparator = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator.Substring(0, 1);
                var categoriesString = contact.Categories;
                if (!String.IsNullOrWhiteSpace(categoriesString))
                {
                    var categories = categoriesString.Split(new string[] { ";", ",", defaultListSeparator }, StringSplitOptions.RemoveEmptyEntries);
                    for (var i = 0; i < categories.Length; i++)
                    {
                        var item = categories[i];
                        Categories.Add(new CategoriesnGroups() { Name = item.Trim(), GroupID = String.Empty });
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when MergeRulesManager.SyncCategories is on. The Gmail branch calls getGroup
        /// directly, so with that switch on a Gmail contact needs a non-null getGroup, which
        /// UpdateContact does not supply by default.
        /// </summary>
        private void UpdateCategories<T>(T cont, Func<string, string, string> getGroup)
        {
            if (cont is Contact && MergeRulesManager.SyncCategories)
            {
                Contact contact = cont as Contact;

                var groupHrefsToDelete = new List<String>();

                // create list of id groups that exists in contact but deleted in outlook
                foreach (var membership in contact.GroupMembership)
                {
                    var groupDeleted = String.IsNullOrEmpty(getGroup(membership.HRef, null)) && !String.IsNullOrEmpty(membership.HRef);
                    if (groupDeleted)
                    {
                        groupHrefsToDelete.Add(membership.HRef);
                    }
                }

                // Unresolvable memberships were collected before clearing, so they survive while
                // all resolvable ones are rebuilt from Categories.
                contact.GroupMembership.Clear();

                // add deleted groups as is
                foreach (var groupHrefToDelete in groupHrefsToDelete)
                {
                    contact.GroupMembership.Add(new GroupMembership() { HRef = groupHrefToDelete });
                }

                // add actual categories to the contact
                foreach (var category in Categories)
                {
                    // The name is resolved to a group href; a category whose name or resolved id
                    // is empty is not written.
                    var id = getGroup(null, category.Name);

                    if (!String.IsNullOrEmpty(category.Name) && !String.IsNullOrEmpty(id))
                    {
                        contact.GroupMembership.Add(new GroupMembership() { HRef = id });
                    }
                }
            }
            else if (cont is ContactItem && MergeRulesManager.SyncCategories)
            {
                ContactItem contact = cont as ContactItem;

                // Names are joined with "; ", so ["Red", "Blue"] gives "Red; Blue". An empty
                // Categories list writes an empty string and clears the item's categories.
                var categoriesString = String.Empty;
                foreach (var category in Categories)
                {
                    if (!String.IsNullOrEmpty(categoriesString))
                    {
                        categoriesString += "; ";
                    }

                    categoriesString += category.Name;
                }
                contact.Categories = categoriesString;
            }
        }

        /// <summary>
        /// Two lists match when they have the same count and every name of the first one has an
        /// exact, case-sensitive match in the second; the scan stops at the first name without a
        /// match. Names are matched one way only, so ["A", "A"] against ["A", "B"] counts two
        /// matches and returns true.
        /// </summary>
        public bool CompareCategories(List<CategoriesnGroups> Categories1, List<CategoriesnGroups> Categories2)
        {
            if (Categories1.Count != Categories2.Count)
            {
                return false;
            }
            var sameItems = 0;
            foreach (var item1 in Categories1)
            {
                var didFound = false;
                foreach (var item2 in Categories2)
                {
                    if (item1.Name.Equals(item2.Name))
                    {
                        didFound = true;
                        sameItems++;
                        break;
                    }
                }

                if (!didFound)
                {
                    break;
                }            
            }

            // sameItems reaches the shared count only when no name was missing.
            if (Categories1.Count == sameItems && Categories2.Count == sameItems)
            {
                return true;
            }
            return false;
        }
        #endregion
        #region Address
        /// <summary>
        /// On Gmail each postal address is routed by its Rel to the home, work or other
        /// GeneralAddress, and other relations are ignored; a second address with the same relation
        /// is passed to the same object again. On Outlook three new addresses are built from the
        /// item's fields with nulls turned into empty strings.
        /// </summary>
        private void ReflectAddress<T>(T cont)
        {
            if (cont is Contact)
            {
                Contact contact = cont as Contact;

                foreach (StructuredPostalAddress add in contact.PostalAddresses)
                {
                    switch (add.Rel)
                    {
                        case "http://schemas.google.com/g/2005#home":
                            AddressHome.Reflect(add);
                            break;
                        case "http://schemas.google.com/g/2005#work":
                            AddressWork.Reflect(add);
                            break;
                        case "http://schemas.google.com/g/2005#other":
                            AddressOther.Reflect(add);
                            break;
                    }
                }
            }
            else if (cont is ContactItem)
            {
                ContactItem contact = cont as ContactItem;

                AddressHome = new GeneralAddress()
                {
                    Street = contact.HomeAddressStreet ?? String.Empty,
                    POBox = contact.HomeAddressPostOfficeBox ?? String.Empty,
                    City = contact.HomeAddressCity ?? String.Empty,
                    State = contact.HomeAddressState ?? String.Empty,
                    ZIP = contact.HomeAddressPostalCode ?? String.Empty,
                    Country = contact.HomeAddressCountry ?? String.Empty
                };
                AddressWork = new GeneralAddress()
                {
                    Street = contact.BusinessAddressStreet ?? String.Empty,
                    POBox = contact.BusinessAddressPostOfficeBox ?? String.Empty,
                    City = contact.BusinessAddressCity ?? String.Empty,
                    State = contact.BusinessAddressState ?? String.Empty,
                    ZIP = contact.BusinessAddressPostalCode ?? String.Empty,
                    Country = contact.BusinessAddressCountry ?? String.Empty
                };
                AddressOther = new GeneralAddress()
                {
                    Street = contact.OtherAddressStreet ?? String.Empty,
                    POBox = contact.OtherAddressPostOfficeBox ?? String.Empty,
                    City = contact.OtherAddressCity ?? String.Empty,
                    State = contact.OtherAddressState ?? String.Empty,
                    ZIP = contact.OtherAddressPostalCode ?? String.Empty,
                    Country = contact.OtherAddressCountry ?? String.Empty
                };
            }
        }

        private void UpdateAddress<T>(T cont)
        {
            if (cont is Contact)
            {
                Contact contact = cont as Contact;

                // All Gmail postal addresses are removed, then only the non-empty ones of home,
                // work and other are added back with their relation, so an empty neutral address
                // removes that address from Gmail.
                contact.PostalAddresses.Clear();

                var addresses = new List<Tuple<GeneralAddress, string>>
                {
                    Tuple.Create(AddressHome, "http://schemas.google.com/g/2005#home"),
                    Tuple.Create(AddressWork, "http://schemas.google.com/g/2005#work"),
                    Tuple.Create(AddressOther, "http://schemas.google.com/g/2005#other"),
                };

                foreach (var address in addresses)
                {
                    if (!address.Item1.IsEmpty())
                    {
                        var add = address.Item1.ToStructuredPostalAddress();
                        add.Rel = address.Item2;
                        contact.PostalAddresses.Add(add);
                    }
                }
            }
            else if (cont is ContactItem)
            {
                ContactItem contact = cont as ContactItem;

                // All eighteen Outlook address fields are written, empty ones included, so a blank
                // neutral value clears the matching Outlook field.
                contact.HomeAddressStreet = AddressHome.Street;
                contact.HomeAddressPostOfficeBox = AddressHome.POBox;
                contact.HomeAddressCity = AddressHome.City;
                contact.HomeAddressState = AddressHome.State;
                contact.HomeAddressPostalCode = AddressHome.ZIP;
                contact.HomeAddressCountry = AddressHome.Country;

                contact.BusinessAddressStreet = AddressWork.Street;
                contact.BusinessAddressPostOfficeBox = AddressWork.POBox;
                contact.BusinessAddressCity = AddressWork.City;
                contact.BusinessAddressState = AddressWork.State;
                contact.BusinessAddressPostalCode = AddressWork.ZIP;
                contact.BusinessAddressCountry = AddressWork.Country;

                contact.OtherAddressStreet = AddressOther.Street;
                contact.OtherAddressPostOfficeBox = AddressOther.POBox;
                contact.OtherAddressCity = AddressOther.City;
                contact.OtherAddressState = AddressOther.State;
                contact.OtherAddressPostalCode = AddressOther.ZIP;
                contact.OtherAddressCountry = AddressOther.Country;
            }
        }
        #endregion
        #region Phone
        /// <summary>
        /// On Gmail one field is filled per known relation, and a later number with the same
        /// relation overwrites an earlier one. A number with no relation or an unknown one falls to
        /// the default branch, where only the labels "work 2" and "home 2" (any case) are kept. On
        /// Outlook nineteen fields are copied directly.
        /// </summary>
        private void ReflectPhone<T>(T cont)
        {
            if (cont is Contact)
            {
                Contact contact = cont as Contact;

                foreach (PhoneNumber ph in contact.Phonenumbers)
                {
                    switch (ph.Rel)
                    {
                        case "http://schemas.google.com/g/2005#mobile":
                            PhoneMobile = ph.Value ?? String.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#work":
                            PhoneWork = ph.Value ?? String.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#home":
                            PhoneHome = ph.Value ?? String.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#work_fax":
                            PhoneWorkFax = ph.Value ?? String.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#home_fax":
                            PhoneHomeFax = ph.Value ?? String.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#pager":
                            PhonePager = ph.Value ?? String.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#other":
                            PhoneCustom = ph.Value ?? String.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#assistant":
                            PhoneAssistant = ph.Value ?? String.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#callback":
                            PhoneCallback = ph.Value ?? String.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#car":
                            PhoneCar = ph.Value ?? String.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#company_main":
                            PhoneCompanyMain = ph.Value ?? String.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#isdn":
                            PhoneISDN = ph.Value ?? String.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#other_fax":
                            PhoneOtherFax = ph.Value ?? String.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#main":
                            PhoneMain = ph.Value ?? String.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#radio":
                            PhoneRadio = ph.Value ?? String.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#telex":
                            PhoneTelex = ph.Value ?? String.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#tty_tdd":
                            PhoneTTY_TDD = ph.Value ?? String.Empty;
                            break;
                        default:
                            // Labelled numbers carry no Rel; a null switch value matches no case
                            // and lands here, which is how the "Home 2" and "Work 2" entries
                            // written by UpdatePhone are read back.
                            if (!String.IsNullOrWhiteSpace(ph.Label))
                            {
                                var label = ph.Label.ToLower();
                                if (label == "work 2")
                                {
                                    PhoneWork2 = ph.Value ?? String.Empty;
                                }
                                else if (label == "home 2")
                                {
                                    PhoneHome2 = ph.Value ?? String.Empty;
                                }
                            }
                            break;
                    }
                }
            }
            else if (cont is ContactItem)
            {
                ContactItem contact = cont as ContactItem;

                PhoneMobile = contact.MobileTelephoneNumber ?? String.Empty;
                PhoneWork = contact.BusinessTelephoneNumber ?? String.Empty;
                PhoneWorkFax = contact.BusinessFaxNumber ?? String.Empty;
                PhoneHome = contact.HomeTelephoneNumber ?? String.Empty;
                PhoneHomeFax = contact.HomeFaxNumber ?? String.Empty;
                PhonePager = contact.PagerNumber ?? String.Empty;
                PhoneCustom = contact.OtherTelephoneNumber ?? String.Empty;
                PhoneAssistant = contact.AssistantTelephoneNumber ?? String.Empty;
                PhoneCallback = contact.CallbackTelephoneNumber ?? String.Empty;
                PhoneCar = contact.CarTelephoneNumber ?? String.Empty;
                PhoneCompanyMain = contact.CompanyMainTelephoneNumber ?? String.Empty;
                PhoneISDN = contact.ISDNNumber ?? String.Empty;
                PhoneOtherFax = contact.OtherFaxNumber ?? String.Empty;
                PhoneMain = contact.PrimaryTelephoneNumber ?? String.Empty;
                PhoneRadio = contact.RadioTelephoneNumber ?? String.Empty;
                PhoneTelex = contact.TelexNumber ?? String.Empty;
                PhoneTTY_TDD = contact.TTYTDDTelephoneNumber ?? String.Empty;
                PhoneHome2 = contact.Home2TelephoneNumber ?? String.Empty;
                PhoneWork2 = contact.Business2TelephoneNumber ?? String.Empty;
            }
        }
        /// <summary>
        /// Each table row holds a value, its relation and an optional label. Gmail's numbers are
        /// cleared and every non-empty value is added back, while Outlook receives all nineteen
        /// fields, empty ones included.
        /// </summary>
        private void UpdatePhone<T>(T cont)
        {
            if (cont is Contact)
            {
                Contact contact = cont as Contact;

                contact.Phonenumbers.Clear();
                foreach (var tuple in new List<Tuple<string, string, string>> 
                        { 
                            Tuple.Create(PhoneMobile, "http://schemas.google.com/g/2005#mobile", string.Empty),
                            Tuple.Create(PhoneWork, "http://schemas.google.com/g/2005#work", string.Empty),
                            Tuple.Create(PhoneHome, "http://schemas.google.com/g/2005#home", string.Empty),
                            Tuple.Create(PhoneWorkFax, "http://schemas.google.com/g/2005#work_fax", string.Empty),
                            Tuple.Create(PhoneHomeFax, "http://schemas.google.com/g/2005#home_fax", string.Empty),
                            Tuple.Create(PhonePager, "http://schemas.google.com/g/2005#pager", string.Empty),
                            Tuple.Create(PhoneCustom, "http://schemas.google.com/g/2005#other", string.Empty),
                            Tuple.Create(PhoneAssistant, "http://schemas.google.com/g/2005#assistant", string.Empty),
                            Tuple.Create(PhoneCallback, "http://schemas.google.com/g/2005#callback", string.Empty),
                            Tuple.Create(PhoneCar, "http://schemas.google.com/g/2005#car", string.Empty),
                            Tuple.Create(PhoneCompanyMain, "http://schemas.google.com/g/2005#company_main", string.Empty),
                            Tuple.Create(PhoneISDN, "http://schemas.google.com/g/2005#isdn", string.Empty),
                            Tuple.Create(PhoneOtherFax, "http://schemas.google.com/g/2005#other_fax", string.Empty),
                            Tuple.Create(PhoneMain, "http://schemas.google.com/g/2005#main", string.Empty),
                            Tuple.Create(PhoneRadio, "http://schemas.google.com/g/2005#radio", string.Empty),
                            Tuple.Create(PhoneTelex, "http://schemas.google.com/g/2005#telex", string.Empty),
                            Tuple.Create(PhoneTTY_TDD, "http://schemas.google.com/g/2005#tty_tdd", string.Empty),
                            Tuple.Create(PhoneHome2, "http://schemas.google.com/g/2005#other", "Home 2"),
                            Tuple.Create(PhoneWork2, "http://schemas.google.com/g/2005#other", "Work 2"),
                        })
                {
                    if (!string.IsNullOrEmpty(tuple.Item1))
                    {
                        // Rows with the "other" relation and a label are written with the Label
                        // only, with no Rel. PhoneCustom shares the "other" relation but has no
                        // label, so it is written with its Rel and read back into PhoneCustom.
                        if (tuple.Item2 == "http://schemas.google.com/g/2005#other" && !String.IsNullOrWhiteSpace(tuple.Item3))
                        {
                            contact.Phonenumbers.Add(new PhoneNumber()
                            {
                                Value = tuple.Item1,
                                Label = tuple.Item3
                            });
                        }
                        else
                        {
                            contact.Phonenumbers.Add(new PhoneNumber()
                            {
                                Value = tuple.Item1,
                                Rel = tuple.Item2
                            });
                        }
                    }
                }
            }
            else if (cont is ContactItem)
            {
                ContactItem contact = cont as ContactItem;

                contact.MobileTelephoneNumber = PhoneMobile;
                contact.BusinessTelephoneNumber = PhoneWork;
                contact.BusinessFaxNumber = PhoneWorkFax;
                contact.HomeTelephoneNumber = PhoneHome;
                contact.HomeFaxNumber = PhoneHomeFax;
                contact.PagerNumber = PhonePager;
                contact.OtherTelephoneNumber = PhoneCustom;
                contact.AssistantTelephoneNumber = PhoneAssistant;
                contact.CallbackTelephoneNumber = PhoneCallback;
                contact.CarTelephoneNumber = PhoneCar;
                contact.CompanyMainTelephoneNumber = PhoneCompanyMain;
                contact.ISDNNumber = PhoneISDN;
                contact.OtherFaxNumber = PhoneOtherFax;
                contact.PrimaryTelephoneNumber = PhoneMain;
                contact.RadioTelephoneNumber = PhoneRadio;
                contact.TelexNumber = PhoneTelex;
                contact.TTYTDDTelephoneNumber = PhoneTTY_TDD;
                contact.Home2TelephoneNumber = PhoneHome2;
                contact.Business2TelephoneNumber = PhoneWork2;
            }
        }
        #endregion
        #region Other
        /// <summary>
        /// Copies notes, nickname, dates, company, ID, websites, IM addresses and the picture, then
        /// in the shared block at the end picks out the "Outlook" web and IM entries for both kinds
        /// of source.
        /// </summary>
        private void ReflectOther<T>(T cont, Func<Uri, Stream> getPhoto)
        {
            OriginalContact = cont;
            if (cont is Contact)
            {
                Contact contact = cont as Contact;

                Notes = contact.Content ?? String.Empty;
                Nickname = contact.ContactEntry.Nickname ?? String.Empty;

                // Only the first event whose relation reads "anniversary" in any case is taken;
                // the anniversary stays MinValue when no such event exists.
                foreach (var eventDate in contact.ContactEntry.Events)
                {
                    if (eventDate.Relation != null && eventDate.Relation.ToLower() == "anniversary")
                    {
                        Anniversary = eventDate.When.StartTime;
                        break;
                    }
                }

                LastModified = contact.Updated;
                // Gmail provides a single Updated time here, so LastModified and CreationTime both
                // take it.
                CreationTime = contact.Updated;
                if (contact.ContactEntry.Birthday != null)
                {
                    Birthday = contact.ContactEntry.Birthday;
                }

                if (contact.Organizations.Count > 0)
                {
                    Company = contact.Organizations[0].Name ?? String.Empty;
                    JobTitle = contact.Organizations[0].Title ?? String.Empty;
                }
                ID = contact.Id ?? String.Empty;

                foreach (Website web in contact.ContactEntry.Websites)
                {
                    if (String.IsNullOrEmpty(web.Rel))
                    {
                        if (String.IsNullOrEmpty(web.Label))
                        {
                            // The website type is its Rel when set, otherwise its Label, otherwise
                            // "other".
                            Web.Add(new WebItem() { Type = "other", Address = web.Href });
                        }
                        else
                        {
                            Web.Add(new WebItem() { Type = web.Label, Address = web.Href });
                        }
                    }
                    else
                    {
                        Web.Add(new WebItem() { Type = web.Rel, Address = web.Href });
                    }
                }

                foreach (IMAddress ima in contact.IMs)
                {
                    if (ima.Protocol != null)
                    {
                        IMs.Add(new IMItem()
                        {
                            Type = ima.Protocol.Substring(ima.Protocol.IndexOf('#') + 1),
                            Address = ima.Address
                        });
                    }
                }

                // A photo is loaded only when picture sync is on, the entry has a photo ETag and a
                // getPhoto callback was given; otherwise both picture fields are null.
                if (MergeRulesManager.SyncPictures && !String.IsNullOrEmpty(contact.PhotoEtag) && getPhoto != null)
                {
                    try
                    {
                        Picture = Image.FromStream(getPhoto((Uri)contact.PhotoUri));
                        PictureHash = contact.PhotoEtag;
                    }
                    catch (System.Exception ex)
                    {
                        // A failure to fetch or decode the photo is logged and leaves the contact
                        // without a picture and hash, so the constructor does not fail.
                        LogManager.Log(ex);
                        Picture = null;
                        PictureHash = null;
                    }
                }
                else
                {
                    Picture = null;
                    PictureHash = null;
                }
           
            }
            else if (cont is ContactItem)
            {
                ContactItem contact = cont as ContactItem;

                Picture = null;
                PictureHash = null;

                // HasPicture is checked before GetPicture, and the hash is computed only for an
                // image that came back non-null.
                if (MergeRulesManager.SyncPictures && contact.HasPicture)
                {
                    Picture = contact.GetPicture();
                    if (Picture != null)
                    {
                        PictureHash = Utility.CreateSHA512Hash(Picture);
                    }
                }

                ID = contact.EntryID;
                Notes = contact.Body ?? String.Empty;
                Nickname = contact.NickName ?? String.Empty;
                // Constants.OutlookDefaultTime marks Outlook's empty date, so the anniversary
                // stays MinValue and the birthday keeps its "no date" default.
                if (contact.Anniversary != Constants.OutlookDefaultTime)
                {
                    Anniversary = contact.Anniversary;
                }

                LastModified = contact.LastModificationTime;
                CreationTime = contact.CreationTime;
                Company = contact.CompanyName ?? String.Empty;
                JobTitle = contact.JobTitle ?? String.Empty;
                if (contact.Birthday != Constants.OutlookDefaultTime)
                {
                    // Formatted with Constants.ShortDateFormat so that an Outlook birthday string
                    // can be compared with the string that Gmail supplies.
                    Birthday = contact.Birthday.ToString(Constants.ShortDateFormat);
                }

                if (!String.IsNullOrEmpty(contact.IMAddress))
                {
                    IMs.Add(new IMItem()
                        {
                            Type = "Outlook",
                            Address = contact.IMAddress
                        });
                }

                if (!String.IsNullOrEmpty(contact.WebPage))
                {
                    Web.Add(new WebItem()
                    {
                        Type = "Outlook",
                        Address = contact.WebPage
                    });
                }
            }

            {
                // The match is case-insensitive, so a Gmail web entry typed "Outlook", as the
                // merge writes it, is read back into OutlookWeb. Only the first such entry is
                // used.
                var webItem = Web.FirstOrDefault(x => x.Type.ToLower() == "outlook");
                if (webItem != null)
                {
                    OutlookWeb = webItem.Address;
                }

                var imItem = IMs.FirstOrDefault(x => x.Type.ToLower() == "outlook");
                if (imItem != null)
                {
                    OutlookIM = imItem.Address;
                }
            }
        }
        /// <summary>
        /// On Gmail this writes notes, nickname, anniversary, birthday, organization, websites and
        /// IM addresses; on Outlook it writes the scalar fields, the dates, and the single IM
        /// address and web page.
        /// </summary>
        private void UpdateOther<T>(T cont)
        {
            OriginalContact = cont;
            if (cont is Contact)
            {
                Contact contact = cont as Contact;

                contact.Content = Notes;
                contact.ContactEntry.Nickname = Nickname;
                // An anniversary is written only when one is set; when it is not, the existing
                // Gmail anniversary event is left as it is.
                if (Anniversary != DateTime.MinValue && Anniversary != Constants.OutlookDefaultTime)
                {
                    Event annyEvent = null;
                    foreach (var eventDate in contact.ContactEntry.Events)
                    {
                        if (eventDate.Relation != null && eventDate.Relation.ToLower() == "anniversary")
                        {
                            annyEvent = eventDate;
                            break;
                        }
                    }


                    // When no anniversary event exists a new one is created; when one exists it is
                    // removed here and added again below, so the Events list ends with one updated
                    // anniversary event.
                    if (annyEvent == null)
                    {
                        annyEvent = new Event()
                        {
                            Relation = "anniversary"
                        };
                    }
                    else
                    {
                        // remove old event
                        contact.ContactEntry.Events.Remove(annyEvent);
                    }

                    // A reused event keeps its existing When; only a new When is marked all-day.
                    if (annyEvent.When == null)
                    {
                        annyEvent.When = new When()
                        {
                            AllDay = true
                        };
                    }

                    annyEvent.When.StartTime = Anniversary;
                    contact.ContactEntry.Events.Add(annyEvent);
                }

                // The "no birthday" marker clears the Gmail birthday by setting it to null instead
                // of writing the marker string.
                if (Birthday != Constants.MinDateInShortFormat)
                {
                    contact.ContactEntry.Birthday = Birthday;
                }
                else
                {
                    contact.ContactEntry.Birthday = null;
                }

                // Organizations are replaced only when company or job title is non-empty; when
                // both are empty the existing Gmail organizations are kept.
                if (!String.IsNullOrEmpty(Company) || !String.IsNullOrEmpty(JobTitle))
                {
                    contact.Organizations.Clear();
                    contact.Organizations.Add(new Organization()
                    {
                        Name = Company,
                        Title = JobTitle,
                        Rel = "http://schemas.google.com/g/2005#other"
                    });
                }

                contact.ContactEntry.Websites.Clear();
                foreach (var web in Web)
                {
                    if (!String.IsNullOrEmpty(web.Address))
                    {
                        // Types listed in Constants.DefaultWebSiteRelations, compared in lower
                        // case, go out as a relation; any other type, including "Outlook", becomes
                        // a free-text Label, and empty addresses are skipped.
                        if (Constants.DefaultWebSiteRelations.Contains(web.Type.ToLower()))
                        {
                            contact.ContactEntry.Websites.Add(new Website()
                            {
                                Href = web.Address,
                                Rel = web.Type
                            });
                        }
                        else
                        {
                            contact.ContactEntry.Websites.Add(new Website()
                            {
                                Href = web.Address,
                                Label = web.Type
                            });
                        }
                    }
                }

                contact.IMs.Clear();
                foreach (var im in IMs)
                {
                    if (!String.IsNullOrEmpty(im.Address))
                    {
                        contact.IMs.Add(
                            new IMAddress()
                            {
                                Address = im.Address,
                                Protocol = Constants.GmailProtocolNames.Contains(im.Type) ? Constants.ProtocolMainPart + im.Type : im.Type,
                                Rel = "http://schemas.google.com/g/2005#other"
                            }
                        );
                    }
                }
            }
            else if (cont is ContactItem)
            {
                ContactItem contact = cont as ContactItem;

                contact.NickName = Nickname;
                contact.Body = Notes;
                contact.CompanyName = Company;
                contact.JobTitle = JobTitle;

                // As on the Gmail side, a missing anniversary is not written, so an existing
                // Outlook anniversary is left as it is.
                if (Anniversary != DateTime.MinValue && Anniversary != Constants.OutlookDefaultTime)
                {
                    contact.Anniversary = Anniversary;
                }

                DateTime birthdayDateTime = DateTime.MinValue;
                // When parsing fails, TryParse sets the value to DateTime.MinValue, so an
                // unparsable birthday string writes Outlook's default date and clears the
                // birthday.
                DateTime.TryParse(Birthday, out birthdayDateTime);
                if (birthdayDateTime != DateTime.MinValue)
                {
                    contact.Birthday = birthdayDateTime;
                }
                else
                {
                    contact.Birthday = Constants.OutlookDefaultTime;
                }

                contact.IMAddress = OutlookIM;
                contact.WebPage = OutlookWeb;
            }
        }
        #endregion
        /// <summary>
        /// T is object, so each Update step picks its Gmail or Outlook branch from the runtime type
        /// of the argument. getGroup is used only by the Gmail branch of UpdateCategories.
        /// </summary>
        public void UpdateContact(object contact, Func<string, string, string> getGroup = null)
        {
            UpdateName<object>(contact);
            UpdateEmail<object>(contact);
            UpdateCategories<object>(contact, getGroup);
            UpdateAddress<object>(contact);
            UpdatePhone<object>(contact);
            UpdateOther<object>(contact);
        }
        #endregion
        #region Merge and Compare
        /// <summary>
        /// Passes each field of this instance and the other contact to act, for use by Equals.
        /// Categories, NameFull, EmailsWithRelations, Web and IMs are not passed; emails are
        /// compared through the plain Emails list.
        /// </summary>
        private void ActWithAllProperties(GeneralContact contact, Action<object, object> act)
        {
            act(NameFirst, contact.NameFirst);
            act(NameLast, contact.NameLast);
            act(NamePrefix, contact.NamePrefix);
            act(NameMiddle, contact.NameMiddle);
            act(NameSuffix, contact.NameSuffix);
            act(AddressHome, contact.AddressHome);
            act(AddressWork, contact.AddressWork);
            act(AddressOther, contact.AddressOther);
            act(PhoneMobile, contact.PhoneMobile);
            act(PhoneWork, contact.PhoneWork);
            act(PhoneHome, contact.PhoneHome);
            act(PhoneWorkFax, contact.PhoneWorkFax);
            act(PhoneHomeFax, contact.PhoneHomeFax);
            act(PhonePager, contact.PhonePager);
            act(PhoneCustom, contact.PhoneCustom);
            act(PhoneAssistant, contact.PhoneAssistant);
            act(PhoneCallback, contact.PhoneCallback);
            act(PhoneCar, contact.PhoneCar);
            act(PhoneCompanyMain, contact.PhoneCompanyMain);
            act(PhoneISDN, contact.PhoneISDN);
            act(PhoneOtherFax, contact.PhoneOtherFax);
            act(PhoneMain, contact.PhoneMain);
            act(PhoneRadio, contact.PhoneRadio);
            act(PhoneTelex, contact.PhoneTelex);
            act(PhoneTTY_TDD, contact.PhoneTTY_TDD);
            act(PhoneWork2, contact.PhoneWork2);
            act(PhoneHome2, contact.PhoneHome2);
            act(Notes, contact.Notes);
            act(Nickname, contact.Nickname);
            act(Anniversary, contact.Anniversary);
            act(Birthday, contact.Birthday);
            act(Company, contact.Company);
            act(JobTitle, contact.JobTitle);
            act(OutlookIM, contact.OutlookIM);
            act(OutlookWeb, contact.OutlookWeb);
            act(Emails, contact.Emails);
            if (MergeRulesManager.SyncPictures)
            {
                // Two contacts of the same kind compare picture hashes directly. For a Gmail and
                // Outlook pair each side's remembered hash is compared with its own current hash,
                // so a picture changed on either side since the last merge makes the pair unequal.
                if ((Type == contact.Type))
                {
                    act(PictureHash, contact.PictureHash);
                }
                else
                {
                    act(PicturesOldHash.GetOrDefault(this.ID), this.PictureHash);
                    act(contact.PicturesOldHash.GetOrDefault(contact.ID), contact.PictureHash);
                }
            }
        }
        /// <summary>
        /// Of this contact and the other one of a pair, the one that stands for Gmail.
        /// </summary>
        private GeneralContact GmailSide(GeneralContact contact)
        {
            // If this instance is not Gmail, the other contact is taken as the Gmail side without
            // checking its Type.
            return Type == Shared.Constants.ContactType.Gmail ? this : contact;
        }

        /// <summary>
        /// Of this contact and the other one of a pair, the one that stands for Outlook. A backup's
        /// card (Imported) is the Outlook side, and the Outlook contact it restores the other.
        /// </summary>
        private GeneralContact OutlookSide(GeneralContact contact)
        {
            return Type == Shared.Constants.ContactType.Outlook || Type == Shared.Constants.ContactType.Imported ? this : contact;
        }

        /// <summary>
        /// Each merged value is assigned to both instances, so after the call they hold the same
        /// scalar values. Results pass through "as string" or "as GeneralAddress", so a result of
        /// another type becomes null.
        /// </summary>
        private void ActWithAllProperties(GeneralContact contact, Func<object, object, object> act)
        {
            // The merge callback always receives the Gmail value first and the Outlook value
            // second, whichever side this instance is.
            GeneralContact gmail = GmailSide(contact);
            GeneralContact outlook = OutlookSide(contact);

            NameFirst = contact.NameFirst = act(gmail.NameFirst, outlook.NameFirst) as string;
            NameLast = contact.NameLast = act(gmail.NameLast, outlook.NameLast) as string;
            NamePrefix = contact.NamePrefix = act(gmail.NamePrefix, outlook.NamePrefix) as string;
            NameMiddle = contact.NameMiddle = act(gmail.NameMiddle, outlook.NameMiddle) as string;
            NameSuffix = contact.NameSuffix = act(gmail.NameSuffix, outlook.NameSuffix) as string;
            AddressHome = contact.AddressHome = act(gmail.AddressHome, outlook.AddressHome) as GeneralAddress;
            AddressWork = contact.AddressWork = act(gmail.AddressWork, outlook.AddressWork) as GeneralAddress;
            AddressOther = contact.AddressOther = act(gmail.AddressOther, outlook.AddressOther) as GeneralAddress;
            PhoneMobile = contact.PhoneMobile = act(gmail.PhoneMobile, outlook.PhoneMobile) as string;
            PhoneWork = contact.PhoneWork = act(gmail.PhoneWork, outlook.PhoneWork) as string;
            PhoneHome = contact.PhoneHome = act(gmail.PhoneHome, outlook.PhoneHome) as string;
            PhoneWorkFax = contact.PhoneWorkFax = act(gmail.PhoneWorkFax, outlook.PhoneWorkFax) as string;
            PhoneHomeFax = contact.PhoneHomeFax = act(gmail.PhoneHomeFax, outlook.PhoneHomeFax) as string;
            PhonePager = contact.PhonePager = act(gmail.PhonePager, outlook.PhonePager) as string;
            PhoneCustom = contact.PhoneCustom = act(gmail.PhoneCustom, outlook.PhoneCustom) as string;
            PhoneAssistant = contact.PhoneAssistant = act(gmail.PhoneAssistant, outlook.PhoneAssistant) as string;
            PhoneCallback = contact.PhoneCallback = act(gmail.PhoneCallback, outlook.PhoneCallback) as string;
            PhoneCar = contact.PhoneCar = act(gmail.PhoneCar, outlook.PhoneCar) as string;
            PhoneCompanyMain = contact.PhoneCompanyMain = act(gmail.PhoneCompanyMain, outlook.PhoneCompanyMain) as string;
            PhoneISDN = contact.PhoneISDN = act(gmail.PhoneISDN, outlook.PhoneISDN) as string;
            PhoneOtherFax = contact.PhoneOtherFax = act(gmail.PhoneOtherFax, outlook.PhoneOtherFax) as string;
            PhoneMain = contact.PhoneMain = act(gmail.PhoneMain, outlook.PhoneMain) as string;
            PhoneRadio = contact.PhoneRadio = act(gmail.PhoneRadio, outlook.PhoneRadio) as string;
            PhoneTelex = contact.PhoneTelex = act(gmail.PhoneTelex, outlook.PhoneTelex) as string;
            PhoneTTY_TDD = contact.PhoneTTY_TDD = act(gmail.PhoneTTY_TDD, outlook.PhoneTTY_TDD) as string;
            PhoneHome2 = contact.PhoneHome2 = act(gmail.PhoneHome2, outlook.PhoneHome2) as string;
            PhoneWork2 = contact.PhoneWork2 = act(gmail.PhoneWork2, outlook.PhoneWork2) as string;
            Notes = contact.Notes = act(gmail.Notes, outlook.Notes) as string;
            Nickname = contact.Nickname = act(gmail.Nickname, outlook.Nickname) as string;
            Anniversary = contact.Anniversary = (DateTime)act(gmail.Anniversary, outlook.Anniversary);
            Birthday = contact.Birthday = act(gmail.Birthday, outlook.Birthday) as string;
            Company = contact.Company = act(gmail.Company, outlook.Company) as string;
            JobTitle = contact.JobTitle = act(gmail.JobTitle, outlook.JobTitle) as string;
            OutlookIM = contact.OutlookIM = act(gmail.OutlookIM, outlook.OutlookIM) as string;
            OutlookWeb = contact.OutlookWeb = act(gmail.OutlookWeb, outlook.OutlookWeb) as string;
            // By now both instances hold the merged OutlookWeb, so outlook.OutlookWeb is the
            // merged value. The Gmail side's "Outlook" web entry is replaced with it, and the
            // entry is added even when empty; UpdateOther skips empty addresses when writing.
            var webItem = gmail.Web.FirstOrDefault(x => x.Type.ToLower() == "outlook");
            if (webItem != null)
            {
                gmail.Web.Remove(webItem);
            }
            gmail.Web.Add(new WebItem() { Type = "Outlook", Address = outlook.OutlookWeb } );
            // The "Outlook" IM entry on the Gmail side is replaced with the merged OutlookIM in
            // the same way.
            var imItem = gmail.IMs.FirstOrDefault(x => x.Type.ToLower() == "outlook");
            if (imItem != null)
            {
                gmail.IMs.Remove(imItem);
            }
            gmail.IMs.Add(new IMItem() { Type = "Outlook", Address = outlook.OutlookIM  });
            // After the address lists are merged, each address also present on the Gmail side
            // takes its Gmail type, matched by exact address, so a merge that picked the Outlook
            // list with its empty types keeps Gmail's relations.
            var emails = act(gmail.EmailsWithRelations, outlook.EmailsWithRelations) as List<EmailItem>;
            var allEmails = Type == Shared.Constants.ContactType.Gmail ? EmailsWithRelations : contact.EmailsWithRelations;
            foreach (var email in allEmails)
            {
                var foundEmail = emails.FirstOrDefault(x => x.Address == email.Address);
                if (foundEmail != null)
                {
                    foundEmail.Type = email.Type;
                }
            }
            // Both instances now refer to the same list object, so a change made through either
            // one is seen by both.
            EmailsWithRelations = contact.EmailsWithRelations = emails;
            if (MergeRulesManager.SyncPictures)
            {
                // The picture merge runs only when either side's current hash differs from the
                // hash remembered for its ID, meaning a picture changed since the last merge.
                if (gmail.PicturesOldHash.GetOrDefault(gmail.ID) != gmail.PictureHash || outlook.PicturesOldHash.GetOrDefault(outlook.ID) != outlook.PictureHash)
                {
                    Console.WriteLine(String.Format("{0} : relation \r\n{1} : {2}\r\n{3} : {4}" ,DateTime.Now, gmail.PicturesOldHash.GetOrDefault(gmail.ID), gmail.PictureHash, outlook.PicturesOldHash.GetOrDefault(outlook.ID), outlook.PictureHash));
                    var bestPicture = act(gmail.Picture, outlook.Picture) as Image;
                    // Images are compared by reference, so NeedUpdatePicture is set on whichever
                    // instance does not already hold the chosen Image object.
                    NeedUpdatePicture = !(bestPicture == this.Picture);
                    contact.NeedUpdatePicture = !(bestPicture == contact.Picture);

                    // The side whose picture lost has its remembered hash removed, and the side
                    // whose picture won records its current hash, so the next merge sees no change
                    // for the winner.
                    if (gmail.Picture != bestPicture)
                    {
                        gmail.PicturesOldHash.RemoveRelationsById(new List<string>() { gmail.ID } );
                    }
                    if (gmail.Picture == bestPicture && gmail.PicturesOldHash.GetOrDefault(gmail.ID) != gmail.PictureHash)
                    {
                        gmail.PicturesOldHash.AddUpdateRelation(gmail.ID, gmail.PictureHash);
                    }


                    if (outlook.Picture != bestPicture)
                    {
                        outlook.PicturesOldHash.RemoveRelationsById(new List<string>() { outlook.ID });
                    }
                    if (outlook.Picture == bestPicture && outlook.PicturesOldHash.GetOrDefault(outlook.ID) != outlook.PictureHash)
                    {
                        outlook.PicturesOldHash.AddUpdateRelation(outlook.ID, outlook.PictureHash);
                    }

                    Picture = contact.Picture = bestPicture;
                }
            }


            if (MergeRulesManager.SyncCategories)
            {
                // Categories are merged as a whole list.
                Categories = contact.Categories = (List<CategoriesnGroups>)MergeRulesManager.MergeObjects(gmail.Categories, gmail.LastModified, outlook.Categories, outlook.LastModified);
            }
        }
        /// <summary>
        /// Each value is merged with its own side's LastModified; which value
        /// MergeRulesManager.MergeObjects keeps is decided there.
        /// </summary>
        public void MergeWithContact(GeneralContact contact)
        {
            // Each value is paired with the modification time of its own side.
            var gmailModified = GmailSide(contact).LastModified;
            var outlookModified = OutlookSide(contact).LastModified;
            Func<object, object, object> merge = (gmailProperty, outlookProperty) => MergeRulesManager.MergeObjects(gmailProperty, gmailModified, outlookProperty, outlookModified);
            ActWithAllProperties(contact, merge);
        }

        public bool IsTheSameContact(GeneralContact contact)
        {
            if (contact != null)
            {
                // Exact equality of non-empty full names counts as a match.
                if (!String.IsNullOrEmpty(this.NameFull) && this.NameFull == contact.NameFull)
                {
                    return true;
                }

                foreach (var email in this.Emails)
                {
                    if (contact.Emails.Any(x => x.ToLower() == email.ToLower()))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Any object that is not a GeneralContact gives false. Every field pair is still compared
        /// after a mismatch, because the callback ANDs each Utility.CompareItems result into
        /// isEqual; categories are added only when category sync is on.
        /// </summary>
        public override bool Equals(object obj)
        {
            GeneralContact gc = obj as GeneralContact;

            if (gc == null)
            {
                return false;
            }

            bool isEqual = true;

            Action<object, object> compareProp = (o1, o2) => isEqual &= Utility.CompareItems(o1, o2);
            ActWithAllProperties(gc, compareProp);

            if (MergeRulesManager.SyncCategories)
            {
                isEqual &= CompareCategories(Categories, gc.Categories);
            }

            return isEqual;
        }

        /// <summary>
        /// With the weights in GetCompareInfo, 7 equals matching first name (1), last name (2) and
        /// full name (4) together, while a single matching email or phone alone scores 8.
        /// </summary>
        public static int MinIdentityScore = 7;
        /// <summary>
        /// Compares only pairs where both values are non-blank: PropertiesNumber counts those pairs
        /// and Score adds the weight of each exact, case-sensitive match. For example "Ann" against
        /// "Ann" and "Lee" against "Li" gives Score 1 and PropertiesNumber 2. Every email of one
        /// contact is compared with every email of the other, so 2 and 3 addresses make 6 compared
        /// pairs. Fax, pager and PhoneCustom numbers are not scored.
        /// </summary>
        public GeneralContactRelationInfo GetCompareInfo(GeneralContact contact)
        {
            var result = new GeneralContactRelationInfo();

            Action<string, string, int> getScore = (thisString, contactString, weight) =>
            {
                if (!String.IsNullOrWhiteSpace(thisString) && !String.IsNullOrWhiteSpace(contactString))
                {
                    result.Score += thisString == contactString ? weight : 0;
                    result.PropertiesNumber++;
                }
            };

            getScore(NameFirst, contact.NameFirst, 1); 
            getScore(NameLast, contact.NameLast, 2);
            getScore(NameFull, contact.NameFull, 4);

            // min score per email 8
            foreach (var email1 in this.Emails)
            {
                foreach (var email2 in contact.Emails)
                {
                    getScore(email1, email2, 8);
                }
            }

            // min score per phone 8
            getScore(PhoneMobile, contact.PhoneMobile, 8);
            getScore(PhoneWork, contact.PhoneWork, 8);
            getScore(PhoneHome, contact.PhoneHome, 8);
            getScore(PhoneAssistant, contact.PhoneAssistant, 8);
            getScore(PhoneCallback, contact.PhoneCallback, 8);
            getScore(PhoneCar, contact.PhoneCar, 8);
            getScore(PhoneCompanyMain, contact.PhoneCompanyMain, 8);
            getScore(PhoneISDN, contact.PhoneISDN, 8);
            getScore(PhoneMain, contact.PhoneMain, 8);
            getScore(PhoneRadio, contact.PhoneRadio, 8);
            getScore(PhoneTelex, contact.PhoneTelex, 8);
            getScore(PhoneTTY_TDD, contact.PhoneTTY_TDD, 8);
            getScore(PhoneHome2, contact.PhoneHome2, 8);
            getScore(PhoneWork2, contact.PhoneWork2, 8);

            getScore(Company, contact.Company, 2);
            getScore(JobTitle, contact.JobTitle, 2);

            getScore(OutlookWeb, contact.OutlookWeb, 4);

            return result;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static void AddRelations(List<GeneralContact> firstContactsList, List<GeneralContact> secondContactsList, bool clearOldRelations = false)
        {
            // Without clearOldRelations the earlier best matches stay, and a new pair must beat or
            // tie them to be recorded.
            if (clearOldRelations)
            {
                firstContactsList.ForEach(x => x.Relations = new GeneralContactRelation());
                secondContactsList.ForEach(x => x.Relations = new GeneralContactRelation());
            }

            // A contact keeps the source contacts with the highest score. At an equal score fewer
            // compared properties wins, and an exact tie on both numbers adds the source to the
            // list. With a current best of Score 9 and 3 properties, a new 9 with 2 properties
            // replaces it, a new 9 with 3 properties is appended, and a new 8 is ignored.
            Action<GeneralContact, GeneralContact, GeneralContactRelationInfo> setRelation = (desctinationContact, sourceContact, compareInfo) =>
                {
                    if (compareInfo.Score == desctinationContact.Relations.CompareInfo.Score && compareInfo.PropertiesNumber == desctinationContact.Relations.CompareInfo.PropertiesNumber) 
                    {
                        desctinationContact.Relations.Contacts.Add(sourceContact);
                    }
                    else if (compareInfo.Score > desctinationContact.Relations.CompareInfo.Score || 
                                (compareInfo.Score == desctinationContact.Relations.CompareInfo.Score && compareInfo.PropertiesNumber < desctinationContact.Relations.CompareInfo.PropertiesNumber))
                    {
                        desctinationContact.Relations = new GeneralContactRelation()
                        { 
                            CompareInfo = compareInfo,
                            Contacts = new List<GeneralContact>() { sourceContact }
                        };
                    }
                };

            foreach (var gc in firstContactsList)
            {
                foreach (var oc in secondContactsList)
                {
                    // One score serves both directions because the scoring is symmetric: each
                    // weighted pair tests plain equality and the email loop covers every pair
                    // either way.
                    var compareInfo = gc.GetCompareInfo(oc);
                    setRelation(gc, oc, compareInfo);
                    setRelation(oc, gc, compareInfo);
                }
            }
        }

        /// <summary>
        /// With neither filter on every contact passes. With the email filter a contact passes when
        /// it has any typed address; with the phone filter, when any of the nineteen phone fields
        /// is non-empty. With both filters on, either condition is enough.
        /// </summary>
        public bool IsContact(SyncSettings settings)
        {
            if (!settings.FilterContactsByEmail && !settings.FilterContactsByPhone)
            {
                return true;
            }

            var isContact = false;
            if (settings.FilterContactsByEmail && EmailsWithRelations.Count > 0)
            {
                isContact = true;
            }

            if (settings.FilterContactsByPhone)
            {
                foreach (var phone in new List<string>() {   PhoneCustom,
                                                             PhoneWork,
                                                             PhoneHome,
                                                             PhoneMobile,
                                                             PhoneHomeFax,
                                                             PhoneWorkFax,
                                                             PhonePager,
                                                             PhoneAssistant,
                                                             PhoneCallback,
                                                             PhoneCar,
                                                             PhoneCompanyMain,
                                                             PhoneISDN,
                                                             PhoneOtherFax,
                                                             PhoneMain,
                                                             PhoneRadio,
                                                             PhoneTelex,
                                                             PhoneTTY_TDD,
                                                             PhoneHome2,
                                                             PhoneWork2 })
                {
                    if (!String.IsNullOrEmpty(phone))
                    {
                        isContact = true;
                        break;
                    }
                }
            }
            return isContact;
        }
        #endregion


        /// <summary>
        /// Reflects over the public instance properties of T, the static type rather than the
        /// runtime type, and lists "Name: value1 - value2" for each property that
        /// Utility.CompareItems finds different, after a first line naming the type. For
        /// GeneralContact the computed DisplayName and ShortName are included as well.
        /// </summary>
        public static string GetDifference<T>(T obj1, T obj2)
        {
            var sb = new List<string>();
            Type type = typeof(T);
            sb.Add(String.Format("Type: {0}", type.ToString()));
            foreach (PropertyInfo info in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var obj1Value = type.GetProperty(info.Name).GetValue(obj1, null);
                var obj2Value = type.GetProperty(info.Name).GetValue(obj2, null);

                if (!Utility.CompareItems(obj1Value, obj2Value))
                {
                    sb.Add(String.Format("{0}: {1} - {2}", info.Name, Utility.ObjectToString(obj1Value), Utility.ObjectToString(obj2Value)));
                }
            }
            return String.Join(Environment.NewLine, sb);
        }
    }
}
