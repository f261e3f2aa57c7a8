/*
 * Maps a contact between a Google contacts entry and an Outlook ContactItem through one neutral
 * shape, and merges, compares and pairs such contacts. Each constructor resets every field and
 * then runs the Reflect steps for names, e-mails, addresses, phones and the rest, recording in
 * Type which side the data came from. UpdateContact runs the matching Update steps to write the
 * fields back into either kind of item. MergeWithContact resolves each field through
 * MergeRulesManager by the two sides' LastModified times and writes the result into both objects.
 * GetCompareInfo scores how alike two contacts are, and AddRelations uses those scores to link
 * each contact to its best matches in the other list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using CommunicationCore.Core;
using Google.Contacts;
using Google.GData.Contacts;
using Microsoft.Office.Interop.Outlook;
using Google.GData.Extensions;
using ContactItem = Microsoft.Office.Interop.Outlook.ContactItem;
using Constants = Shared.Constants;
using GContact = Google.GData.Contacts;
using OutlookGmailSync.Managers;

namespace OutlookGmailSync.Core
{
    /// <summary>
    /// Holds the field set shared by both sides. Type records which side an instance was read from,
    /// and merging uses it to decide which object supplies the Gmail value and which supplies the
    /// Outlook value.
    /// </summary>
    public class GeneralContact
    {
        #region Constructors and Initialization

        /// <summary>
        /// Reads a Google contact. getPhoto is handed on to ReflectOther.
        /// </summary>
        public GeneralContact(Contact contact, Func<Uri, Stream> getPhoto)
        {
            Type = Constants.ContactType.Gmail;
            // This must run before the Reflect steps. They append to the lists and call Reflect on
            // the address objects that this creates, so without it those would be null.
            InitializeProperties();

            ReflectName(contact);
            ReflectEmail(contact);
            ReflectAddress(contact);
            ReflectPhone(contact);
            ReflectOther(contact, getPhoto);
        }

        /// <summary>
        /// Reads an Outlook item. No photo loader applies here, so null goes to ReflectOther.
        /// </summary>
        public GeneralContact(ContactItem contact)
        {
            Type = Constants.ContactType.Outlook;
            InitializeProperties();

            ReflectName(contact);
            ReflectEmail(contact);
            ReflectAddress(contact);
            ReflectPhone(contact);
            ReflectOther(contact, null);
        }

        /// <summary>
        /// Sets every text field to empty and every list and address to a fresh object, so later
        /// code can read them without null checks. Birthday and Anniversary get the sentinels that
        /// the Update steps treat as unset.
        /// </summary>
        private void InitializeProperties()
        {
            NamePrefix = string.Empty;
            NameFirst = string.Empty;
            NameMiddle = string.Empty;
            NameLast = string.Empty;
            NameSuffix = string.Empty;
            AddressHome = new GeneralAddress();
            AddressWork = new GeneralAddress();
            AddressOther = new GeneralAddress();
            PhoneMobile = string.Empty;
            PhoneWork = string.Empty;
            PhoneHome = string.Empty;
            PhoneWorkFax = string.Empty;
            PhoneHomeFax = string.Empty;
            PhonePager = string.Empty;
            PhoneCustom = string.Empty;
            Company = string.Empty;
            JobTitle = string.Empty;

            // Birthday is kept as a string. UpdateOther compares it against this sentinel to clear
            // the Google birthday.
            Birthday = Managers.Constants.MinDateInShortFormat;
            Picture = null;
            Emails = new List<string>();
            IMs = new List<IMItem>();
            Web = new List<WebItem>();
            OutlookWeb = string.Empty;
            OutlookIM = string.Empty;
            EmailsWithRelations = new List<EmailItem>();
            Relations = new GeneralContactRelation();
            Notes = string.Empty;
            Nickname = string.Empty;
            // MinValue marks no anniversary, and both Update branches skip writing it in that
            // case.
            Anniversary = DateTime.MinValue;
        }

        #endregion Constructors and Initialization

        #region Events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            // Raises PropertyChanged only when a handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        #endregion Events

        #region Name

        /// <summary>
        /// T is resolved only at run time. The method tests for a Google Contact, then for an
        /// Outlook ContactItem, and does nothing for any other type. Null parts become empty
        /// strings, so later trims and comparisons never meet null.
        /// </summary>
        private void ReflectName<T>(T cont)
        {
            if (cont is Contact)
            {
                var contact = cont as Contact;
                NameFirst = contact.Name.GivenName ?? string.Empty;
                NameLast = contact.Name.FamilyName ?? string.Empty;
                NamePrefix = contact.Name.NamePrefix ?? string.Empty;
                NameSuffix = contact.Name.NameSuffix ?? string.Empty;
                NameMiddle = contact.Name.AdditionalName ?? string.Empty;
                NameFull = contact.Name.FullName ?? string.Empty;
            }
            else if (cont is ContactItem)
            {
                var contactItem = cont as ContactItem;
                NameFirst = contactItem.FirstName ?? string.Empty;
                NameLast = contactItem.LastName ?? string.Empty;
                // Outlook's Title holds the name prefix, so it maps to NamePrefix both here and in
                // UpdateName.
                NamePrefix = contactItem.Title ?? string.Empty;
                NameSuffix = contactItem.Suffix ?? string.Empty;
                NameMiddle = contactItem.MiddleName ?? string.Empty;
                NameFull = contactItem.FullName ?? string.Empty;
            }
        }

        /// <summary>
        /// Writes the five name parts back. On the Google side the whole Name object is replaced
        /// rather than edited in place.
        /// </summary>
        private void UpdateName<T>(T cont)
        {
            if (cont is Contact)
            {
                var contact = cont as Contact;
                contact.Name = new Name()
                {
                    GivenName = NameFirst,
                    FamilyName = NameLast,
                    NamePrefix = NamePrefix,
                    NameSuffix = NameSuffix,
                    AdditionalName = NameMiddle,
                };
            }
            else if (cont is ContactItem)
            {
                var contactItem = cont as ContactItem;

                contactItem.FirstName = NameFirst;
                contactItem.LastName = NameLast;
                contactItem.Title = NamePrefix;
                contactItem.Suffix = NameSuffix;
                contactItem.MiddleName = NameMiddle;
            }
        }

        #endregion Name

        #region Emails

        /// <summary>
        /// Fills two views of the addresses. Emails holds bare addresses for matching and
        /// comparing. EmailsWithRelations keeps each address with its type for writing back to
        /// Google.
        /// </summary>
        private void ReflectEmail<T>(T cont)
        {
            if (cont is Contact)
            {
                var contact = cont as Contact;
                Emails = new List<string>();
                // Addresses are added as Google gives them, in Google's order.
                foreach (EMail e in contact.Emails)
                {
                    Emails.Add(e.Address);
                }

                // The type comes from Rel when it is set, else from a non-empty Label, else from
                // the generic other relation. Every Google-sourced entry therefore carries a
                // non-empty type.
                foreach (EMail e in contact.Emails)
                {
                    if (e.Rel != null)
                    {
                        EmailsWithRelations.Add(new EmailItem()
                        {
                            Address = e.Address,
                            Type = e.Rel
                        });
                    }
                    else if (!string.IsNullOrEmpty(e.Label))
                    {
                        EmailsWithRelations.Add(new EmailItem()
                        {
                            Address = e.Address,
                            Type = e.Label
                        });
                    }
                    else
                    {
                        EmailsWithRelations.Add(new EmailItem()
                        {
                            Address = e.Address,
                            Type = "http://schemas.google.com/g/2005#other",
                        });
                    }
                }

            }
            else if (cont is ContactItem)
            {
                var contactItem = cont as ContactItem;
                Emails = new List<string>();
                // Outlook exposes three fixed slots, and empty slots are skipped. An item with
                // only slot 3 filled yields a one-item list.
                List<string> l = new List<string> { contactItem.Email1Address, contactItem.Email2Address, contactItem.Email3Address };
                foreach (string s in l)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        Emails.Add(s);
                    }
                }

                List<string> l2 = new List<string> { contactItem.Email1Address, contactItem.Email2Address, contactItem.Email3Address };
                foreach (string s in l2)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        // Outlook has no e-mail types, so the type is left empty. UpdateEmail
                        // turns an empty type into the other relation when writing to Google, and
                        // the merge copies Google types onto matching addresses.
                        EmailsWithRelations.Add(new EmailItem()
                        {
                            Address = s,
                            Type = ""
                        });
                    }
                }
            }
        }

        /// <summary>
        /// On the Google side, the address list is rebuilt from EmailsWithRelations in order.
        /// </summary>
        private void UpdateEmail<T>(T cont)
        {
            if (cont is Contact)
            {
                var contact = cont as Contact;
                contact.Emails.Clear();
                foreach (EmailItem email in EmailsWithRelations)
                {
                    EMail e = new EMail() { Address = email.Address };
                    if (!string.IsNullOrEmpty(email.Type))
                    {
                        // A type that contains the relation base becomes Rel. Any other non-empty
                        // type, such as a custom name, is kept as a Label, which mirrors how
                        // ReflectEmail read them.
                        if (email.Type.Contains(Managers.Constants.RelationMainPart))
                        {
                            e.Rel = email.Type;
                        }
                        else
                        {
                            e.Label = email.Type;
                        }
                    }
                    else
                    {
                        // An empty type, which every Outlook-sourced entry has, becomes the
                        // generic other relation.
                        e.Rel = "http://schemas.google.com/g/2005#other";
                    }
                    contact.Emails.Add(e);
                }
            }
            else if (cont is ContactItem)
            {
                var contactItem = cont as ContactItem;

                // Outlook has only three e-mail slots, so entries past the third are dropped. When
                // there are fewer entries, the remaining slots are cleared.
                if (EmailsWithRelations.Count > 0)
                {
                    contactItem.Email1Address = EmailsWithRelations[0].Address;
                }
                else
                {
                    contactItem.Email1Address = string.Empty;
                }
                if (EmailsWithRelations.Count > 1)
                {
                    contactItem.Email2Address = EmailsWithRelations[1].Address;
                }
                else
                {
                    contactItem.Email2Address = string.Empty;
                }
                if (EmailsWithRelations.Count > 2)
                {
                    contactItem.Email3Address = EmailsWithRelations[2].Address;
                }
                else
                {
                    contactItem.Email3Address = string.Empty;
                }
            }
        }

        #endregion Emails

        #region Address

        /// <summary>
        /// On Google, each postal address is routed by its relation to home, work or other, and
        /// addresses with any other relation are ignored. This relies on InitializeProperties
        /// having created the three address objects.
        /// </summary>
        private void ReflectAddress<T>(T cont)
        {
            if (cont is Contact)
            {
                var contact = cont as Contact;
                foreach (StructuredPostalAddress address in contact.PostalAddresses)
                {
                    switch (address.Rel)
                    {
                        case "http://schemas.google.com/g/2005#home":
                            AddressHome.Reflect(address);
                            break;
                        case "http://schemas.google.com/g/2005#work":
                            AddressWork.Reflect(address);
                            break;
                        case "http://schemas.google.com/g/2005#other":
                            AddressOther.Reflect(address);
                            break;
                        default:
                            break;
                    }
                }
            }
            else if (cont is ContactItem)
            {
                var contactItem = cont as ContactItem;
                // Outlook stores each address as separate fields. Each kind is rebuilt as a new
                // object, with nulls turned into empty strings.
                AddressHome = new GeneralAddress()
                {
                    Street = contactItem.HomeAddressStreet ?? string.Empty,
                    POBox = contactItem.HomeAddressPostOfficeBox ?? string.Empty,
                    City = contactItem.HomeAddressCity ?? string.Empty,
                    State = contactItem.HomeAddressState ?? string.Empty,
                    ZIP = contactItem.HomeAddressPostalCode ?? string.Empty,
                    Country = contactItem.HomeAddressCountry ?? string.Empty
                };
                AddressWork = new GeneralAddress()
                {
                    Street = contactItem.BusinessAddressStreet ?? string.Empty,
                    POBox = contactItem.BusinessAddressPostOfficeBox ?? string.Empty,
                    City = contactItem.BusinessAddressCity ?? string.Empty,
                    State = contactItem.BusinessAddressState ?? string.Empty,
                    ZIP = contactItem.BusinessAddressPostalCode ?? string.Empty,
                    Country = contactItem.BusinessAddressCountry ?? string.Empty
                };
                AddressOther = new GeneralAddress()
                {
                    Street = contactItem.OtherAddressStreet ?? string.Empty,
                    POBox = contactItem.OtherAddressPostOfficeBox ?? string.Empty,
                    City = contactItem.OtherAddressCity ?? string.Empty,
                    State = contactItem.OtherAddressState ?? string.Empty,
                    ZIP = contactItem.OtherAddressPostalCode ?? string.Empty,
                    Country = contactItem.OtherAddressCountry ?? string.Empty
                };
            }
        }

        /// <summary>
        /// On the Google side, existing addresses are cleared and only non-empty ones are added
        /// back with their relation. An address emptied here is therefore removed from Google.
        /// </summary>
        private void UpdateAddress<T>(T cont)
        {
            if (cont is Contact)
            {
                var contact = cont as Contact;
                contact.PostalAddresses.Clear();
                var l = new List<Tuple<GeneralAddress, string>>();
                l.Add(Tuple.Create(AddressHome, "http://schemas.google.com/g/2005#home"));
                l.Add(Tuple.Create(AddressWork, "http://schemas.google.com/g/2005#work"));
                l.Add(Tuple.Create(AddressOther, "http://schemas.google.com/g/2005#other"));
                foreach (Tuple<GeneralAddress, string> t in l)
                {
                    if (!t.Item1.IsEmpty())
                    {
                        var a = t.Item1.ToStructuredPostalAddress();
                        a.Rel = t.Item2;
                        contact.PostalAddresses.Add(a);
                    }
                }

            }
            else if (cont is ContactItem)
            {
                var contactItem = cont as ContactItem;
                // On the Outlook side, all three addresses are written field by field, so empty
                // values clear the Outlook fields.
                contactItem.HomeAddressStreet = AddressHome.Street;
                contactItem.HomeAddressPostOfficeBox = AddressHome.POBox;
                contactItem.HomeAddressCity = AddressHome.City;
                contactItem.HomeAddressState = AddressHome.State;
                contactItem.HomeAddressPostalCode = AddressHome.ZIP;
                contactItem.HomeAddressCountry = AddressHome.Country;

                contactItem.BusinessAddressStreet = AddressWork.Street;
                contactItem.BusinessAddressPostOfficeBox = AddressWork.POBox;
                contactItem.BusinessAddressCity = AddressWork.City;
                contactItem.BusinessAddressState = AddressWork.State;
                contactItem.BusinessAddressPostalCode = AddressWork.ZIP;
                contactItem.BusinessAddressCountry = AddressWork.Country;

                contactItem.OtherAddressStreet = AddressOther.Street;
                contactItem.OtherAddressPostOfficeBox = AddressOther.POBox;
                contactItem.OtherAddressCity = AddressOther.City;
                contactItem.OtherAddressState = AddressOther.State;
                contactItem.OtherAddressPostalCode = AddressOther.ZIP;
                contactItem.OtherAddressCountry = AddressOther.Country;
            }
        }

        #endregion Address

        #region Phone

        /// <summary>
        /// Google numbers are routed by relation. When two numbers share a relation, the later one
        /// overwrites the earlier, and numbers with unlisted relations are dropped. The other
        /// relation maps to PhoneCustom.
        /// </summary>
        private void ReflectPhone<T>(T cont)
        {
            if (cont is Contact)
            {
                var contact = cont as Contact;
                foreach (PhoneNumber number in contact.Phonenumbers)
                {
                    switch (number.Rel)
                    {
                        case "http://schemas.google.com/g/2005#mobile":
                            PhoneMobile = number.Value ?? string.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#work":
                            PhoneWork = number.Value ?? string.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#home":
                            PhoneHome = number.Value ?? string.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#work_fax":
                            PhoneWorkFax = number.Value ?? string.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#home_fax":
                            PhoneHomeFax = number.Value ?? string.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#pager":
                            PhonePager = number.Value ?? string.Empty;
                            break;
                        case "http://schemas.google.com/g/2005#other":
                            PhoneCustom = number.Value ?? string.Empty;
                            break;
                        default:
                            break;
                    }
                }
            }
            else if (cont is ContactItem)
            {
                var contactItem = cont as ContactItem;
                // Each Outlook number field maps to one slot. OtherTelephoneNumber fills
                // PhoneCustom, matching the Google other relation.
                PhoneMobile = contactItem.MobileTelephoneNumber ?? string.Empty;
                PhoneWork = contactItem.BusinessTelephoneNumber ?? string.Empty;
                PhoneWorkFax = contactItem.BusinessFaxNumber ?? string.Empty;
                PhoneHome = contactItem.HomeTelephoneNumber ?? string.Empty;
                PhoneHomeFax = contactItem.HomeFaxNumber ?? string.Empty;
                PhonePager = contactItem.PagerNumber ?? string.Empty;
                PhoneCustom = contactItem.OtherTelephoneNumber ?? string.Empty;
            }

        }

        /// <summary>
        /// On the Google side, the list is rebuilt from the seven slots in a fixed order. Only
        /// non-empty values are added, so a cleared slot removes that number.
        /// </summary>
        private void UpdatePhone<T>(T cont)
        {
            if (cont is Contact)
            {
                var contact = cont as Contact;
                contact.Phonenumbers.Clear();
                var l = new List<Tuple<string, string>>();
                l.Add(Tuple.Create(PhoneMobile, "http://schemas.google.com/g/2005#mobile"));
                l.Add(Tuple.Create(PhoneWork, "http://schemas.google.com/g/2005#work"));
                l.Add(Tuple.Create(PhoneHome, "http://schemas.google.com/g/2005#home"));
                l.Add(Tuple.Create(PhoneWorkFax, "http://schemas.google.com/g/2005#work_fax"));
                l.Add(Tuple.Create(PhoneHomeFax, "http://schemas.google.com/g/2005#home_fax"));
                l.Add(Tuple.Create(PhonePager, "http://schemas.google.com/g/2005#pager"));
                l.Add(Tuple.Create(PhoneCustom, "http://schemas.google.com/g/2005#other"));
                foreach (Tuple<string, string> t in l)
                {
                    if (!string.IsNullOrEmpty(t.Item1))
                    {
                        contact.Phonenumbers.Add(new PhoneNumber() { Value = t.Item1, Rel = t.Item2 });
                    }
                }

            }
            else if (cont is ContactItem)
            {
                var contactItem = cont as ContactItem;

                // On the Outlook side, all seven fields are written, empty ones included, so an
                // empty slot clears the Outlook field.
                contactItem.MobileTelephoneNumber = PhoneMobile;
                contactItem.BusinessTelephoneNumber = PhoneWork;
                contactItem.BusinessFaxNumber = PhoneWorkFax;
                contactItem.HomeTelephoneNumber = PhoneHome;
                contactItem.HomeFaxNumber = PhoneHomeFax;
                contactItem.PagerNumber = PhonePager;
                contactItem.OtherTelephoneNumber = PhoneCustom;
            }
        }

        #endregion Phone

        #region Others

        /// <summary>
        /// Stores the source item in OriginalContact and copies notes, nickname, dates, company,
        /// ID, web sites and IM addresses. It then picks the entries typed Outlook into OutlookWeb
        /// and OutlookIM.
        /// </summary>
        private void ReflectOther<T>(T cont, Func<Uri, Stream> getPhoto)
        {
            OriginalContact = cont;
            if (cont is Contact)
            {
                var contact = cont as Contact;
                Notes = (contact.Content as string) ?? string.Empty;
                Nickname = contact.ContactEntry.Nickname ?? string.Empty;
                foreach (GContact.Event ev in contact.ContactEntry.Events)
                {
                    // Only the first event whose relation reads anniversary, in any case, is
                    // taken.
                    if (ev.Relation != null && ev.Relation.ToLower() == "anniversary")
                    {
                        Anniversary = ev.When.StartTime;
                        break;
                    }
                }

                LastModified = contact.Updated;
                // Google gives only an update time here, so it fills both LastModified and
                // CreationTime.
                CreationTime = contact.Updated;
                if (contact.ContactEntry.Birthday != null)
                {
                    Birthday = contact.ContactEntry.Birthday;
                }

                // Only the first organization is read.
                if (contact.Organizations.Count > 0)
                {
                    Company = contact.Organizations[0].Name ?? string.Empty;
                    JobTitle = contact.Organizations[0].Title ?? string.Empty;
                }

                // This goes through the ID setter, which rewrites the path segment.
                ID = (contact.Id as string) ?? string.Empty;

                // The type comes from Rel when it is set, else from Label, else from the word
                // other.
                foreach (GContact.Website e in contact.ContactEntry.Websites)
                {
                    if (string.IsNullOrEmpty(e.Rel))
                    {
                        if (string.IsNullOrEmpty(e.Label))
                        {
                            Web.Add(new WebItem()
                            {
                                Type = "other",
                                Address = e.Href
                            });
                        }
                        else
                        {
                            Web.Add(new WebItem()
                            {
                                Type = e.Label,
                                Address = e.Href
                            });
                        }
                    }
                    else
                    {
                        Web.Add(new WebItem()
                        {
                            Type = e.Rel,
                            Address = e.Href
                        });
                    }
                }

                foreach (IMAddress i in contact.IMs)
                {
                    if (i.Protocol != null)
                    {
                        // The type is the protocol text after its '#', so a protocol ending in
                        // '#SKYPE' gives SKYPE. With no '#', IndexOf returns -1, so the whole
                        // protocol is kept. Entries with no protocol are skipped.
                        IMs.Add(new IMItem()
                        {
                            Type = i.Protocol.Substring(i.Protocol.IndexOf('#') + 1),
                            Address = i.Address
                        });
                    }
                }

            }
            else if (cont is ContactItem)
            {
                var outlookItem = cont as ContactItem;

                ID = outlookItem.EntryID;
                Notes = outlookItem.Body ?? string.Empty;
                Nickname = outlookItem.NickName ?? string.Empty;
                // OutlookDefaultTime marks an unset date in Outlook. In that case Anniversary
                // stays MinValue.
                if (outlookItem.Anniversary != Managers.Constants.OutlookDefaultTime)
                {
                    Anniversary = outlookItem.Anniversary;
                }
                LastModified = outlookItem.LastModificationTime;
                CreationTime = outlookItem.CreationTime;
                Company = outlookItem.CompanyName ?? string.Empty;
                JobTitle = outlookItem.JobTitle ?? string.Empty;
                if (outlookItem.Birthday != Managers.Constants.OutlookDefaultTime)
                {
                    // Birthday is stored as text in ShortDateFormat, the same string form the
                    // Google side holds.
                    Birthday = outlookItem.Birthday.ToString(Managers.Constants.ShortDateFormat);
                }
                if (!string.IsNullOrEmpty(outlookItem.IMAddress))
                {
                    // Outlook has one IM field and one web page field. Each is tagged with the
                    // type Outlook so it can be found again after a merge.
                    IMs.Add(new IMItem()
                    {
                        Type = "Outlook",
                        Address = outlookItem.IMAddress,
                    });
                }
                if (!string.IsNullOrEmpty(outlookItem.WebPage))
                {
                    Web.Add(new WebItem()
                    {
                        Type = "Outlook",
                        Address = outlookItem.WebPage,
                    });
                }
            }

            // The lookup ignores case, so on the Google side a site labelled outlook in any casing
            // is picked. Only the first match counts.
            var outlookWeb = Web.FirstOrDefault(x => x.Type.ToLower() == "outlook");
            if (outlookWeb != null)
            {
                OutlookWeb = outlookWeb.Address;
            }

            // The same rule applies to IM entries. An IM typed Outlook comes from the Outlook
            // branch or, on Google, from a protocol whose text after '#' reads outlook in any
            // case.
            var outlookIM = IMs.FirstOrDefault(x => x.Type.ToLower() == "outlook");
            if (outlookIM != null)
            {
                OutlookIM = outlookIM.Address;
            }
        }

        /// <summary>
        /// Writes the remaining fields into the item, mirroring ReflectOther, and records the item
        /// as OriginalContact.
        /// </summary>
        private void UpdateOther<T>(T cont)
        {
            OriginalContact = cont;
            if (cont is Contact)
            {
                var contact = cont as Contact;
                contact.Content = Notes;
                contact.ContactEntry.Nickname = Nickname;

                // An anniversary is written only when it is set. An unset value leaves the Google
                // events as they are.
                if (Anniversary != DateTime.MinValue && Anniversary != Managers.Constants.OutlookDefaultTime)
                {
                    GContact.Event ev = null;
                    // Finds the existing anniversary event by the same case-insensitive relation
                    // test that ReflectOther uses.
                    foreach (GContact.Event e in contact.ContactEntry.Events)
                    {
                        if (e.Relation != null && e.Relation.ToLower() == "anniversary")
                        {
                            ev = e;
                            break;
                        }
                    }

                    if (ev == null)
                    {
                        ev = new Google.GData.Contacts.Event() { Relation = "anniversary" };
                    }
                    else
                    {
                        // The existing event is taken out and added back after its date is set, so
                        // the contact keeps one anniversary event rather than gaining a second.
                        contact.ContactEntry.Events.Remove(ev);
                    }
                    // A newly created event has no When yet, so one is created as an all-day date.
                    if (ev.When == null)
                    {
                        ev.When = new When()
                        {
                            AllDay = true,
                        };
                    }

                    ev.When.StartTime = Anniversary;

                    contact.ContactEntry.Events.Add(ev);
                }
                // The sentinel from InitializeProperties, including one produced by a merge,
                // clears the Google birthday.
                if (Birthday != Managers.Constants.MinDateInShortFormat)
                {
                    contact.ContactEntry.Birthday = Birthday;
                }
                else
                {
                    contact.ContactEntry.Birthday = null;
                }

                // Organizations are replaced only when there is a company or a job title. When
                // both are empty, the existing Google organizations are kept.
                if (!string.IsNullOrEmpty(Company) || !string.IsNullOrEmpty(JobTitle))
                {
                    contact.Organizations.Clear();
                    // The single organization is written with the other relation.
                    contact.Organizations.Add(new Organization() { Name = Company, Title = JobTitle, Rel = "http://schemas.google.com/g/2005#other" });
                }

                // Web sites are cleared and rebuilt, and entries with an empty address are
                // skipped.
                contact.ContactEntry.Websites.Clear();
                foreach (WebItem webItem in Web)
                {
                    if (!string.IsNullOrEmpty(webItem.Address))
                    {
                        // A type found, lowercased, in DefaultWebSiteRelations is sent as Rel. Any
                        // other type, including the Outlook tag, is sent as a Label.
                        if (Managers.Constants.DefaultWebSiteRelations.Contains(webItem.Type.ToLower()))
                        {
                            contact.ContactEntry.Websites.Add(new GContact.Website()
                            {
                                Href = webItem.Address,
                                Rel = webItem.Type,
                            });
                        }
                        else
                        {
                            contact.ContactEntry.Websites.Add(new GContact.Website()
                            {
                                Href = webItem.Address,
                                Label = webItem.Type,
                            });
                        }
                    }
                }


                // IM addresses are cleared and rebuilt. Entries with an empty address are skipped,
                // and each added entry gets the other relation.
                contact.IMs.Clear();
                foreach (IMItem im in IMs)
                {
                    if (!string.IsNullOrEmpty(im.Address))
                    {
                        // Types listed in GmailProtocolNames get ProtocolMainPart put back in
                        // front, undoing the split done in ReflectOther. Other types are sent as
                        // they are.
                        contact.IMs.Add(new IMAddress()
                        {
                            Address = im.Address,
                            Protocol = Managers.Constants.GmailProtocolNames.Contains(im.Type) ? Managers.Constants.ProtocolMainPart + im.Type : im.Type,
                            Rel = "http://schemas.google.com/g/2005#other",
                        });
                    }
                }
            }
            else if (cont is ContactItem)
            {
                var outlookItem = cont as ContactItem;
                outlookItem.NickName = Nickname;
                outlookItem.Body = Notes;
                outlookItem.CompanyName = Company;
                outlookItem.JobTitle = JobTitle;
                // This uses the same unset test as the Google branch, so an unset anniversary
                // leaves the Outlook field unchanged.
                if (Anniversary != DateTime.MinValue && Anniversary != Managers.Constants.OutlookDefaultTime)
                {
                    outlookItem.Anniversary = Anniversary;
                }
                DateTime d = DateTime.MinValue;
                // TryParse uses the current culture. When the text does not parse, d stays
                // MinValue and OutlookDefaultTime is written instead, which marks the Outlook
                // birthday as unset.
                DateTime.TryParse(Birthday, out d);
                if (d != DateTime.MinValue)
                {
                    outlookItem.Birthday = d;
                }
                else
                {
                    outlookItem.Birthday = Managers.Constants.OutlookDefaultTime;
                }
                // Only the merged OutlookIM and OutlookWeb values reach Outlook. Other IM and web
                // entries exist only on the Google side.
                outlookItem.IMAddress = OutlookIM;
                outlookItem.WebPage = OutlookWeb;
            }
        }

        #endregion Others

        /// <summary>
        /// T is inferred as object, so each Update step picks its branch from the run-time type. An
        /// item of any other type is left untouched.
        /// </summary>
        public void UpdateContact(object contact)
        {
            UpdateName(contact);
            UpdateEmail(contact);
            UpdateAddress(contact);
            UpdatePhone(contact);
            UpdateOther(contact);
        }

        /// <summary>
        /// Calls act once per compared field, with this contact's value first and the other
        /// contact's value second. Emails is passed as the plain address list, so e-mail types take
        /// no part.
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
            act(Notes, contact.Notes);
            act(Nickname, contact.Nickname);
            act(Anniversary, contact.Anniversary);
            act(Birthday, contact.Birthday);
            act(Company, contact.Company);
            act(JobTitle, contact.JobTitle);
            act(OutlookIM, contact.OutlookIM);
            act(OutlookWeb, contact.OutlookWeb);
            act(Emails, contact.Emails);
        }

        /// <summary>
        /// Arguments are ordered by side, not by receiver. Type decides which object supplies the
        /// Gmail value and which supplies the Outlook value. Each result is written into both
        /// objects, so afterwards both hold the same fields.
        /// </summary>
        private void ActWithAllProperties(GeneralContact contact, Func<object, object, object> act)
        {
            GeneralContact gmail = Type == Constants.ContactType.Gmail ? this : contact;
            GeneralContact outlook = Type == Constants.ContactType.Outlook ? this : contact;

            // The chained assignment stores the merged value in this object and in contact.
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
            Notes = contact.Notes = act(gmail.Notes, outlook.Notes) as string;
            Nickname = contact.Nickname = act(gmail.Nickname, outlook.Nickname) as string;
            // Anniversary is a value type, so the result is unboxed with a cast instead of as.
            Anniversary = contact.Anniversary = (DateTime)act(gmail.Anniversary, outlook.Anniversary);
            Birthday = contact.Birthday = act(gmail.Birthday, outlook.Birthday) as string;
            Company = contact.Company = act(gmail.Company, outlook.Company) as string;
            JobTitle = contact.JobTitle = act(gmail.JobTitle, outlook.JobTitle) as string;
            OutlookIM = contact.OutlookIM = act(gmail.OutlookIM, outlook.OutlookIM) as string;
            OutlookWeb = contact.OutlookWeb = act(gmail.OutlookWeb, outlook.OutlookWeb) as string;

            // The Gmail side's Outlook-typed web entry is replaced with one holding the merged
            // OutlookWeb, which UpdateOther then writes back to Google as a labelled site.
            var outlookWeb = gmail.Web.FirstOrDefault(x => x.Type.ToLower() == "outlook");
            if (outlookWeb != null)
            {
                gmail.Web.Remove(outlookWeb);
            }
            gmail.Web.Add(new WebItem()
            {
                Type = "Outlook",
                Address = outlook.OutlookWeb,
            });

            // The Gmail side's Outlook-typed IM entry is likewise replaced with one holding the
            // merged OutlookIM.
            var outlookIM = gmail.IMs.FirstOrDefault(x => x.Type.ToLower() == "outlook");
            if (outlookIM != null)
            {
                gmail.IMs.Remove(outlookIM);
            }
            gmail.IMs.Add(new IMItem()
            {
                Type = "Outlook",
                Address = outlook.OutlookIM,
            });

            // The merged list comes from act. Afterwards, each Gmail entry's type is copied onto
            // the merged entry with the exact same address, because Outlook entries carry empty
            // types. For example, if the merge keeps an Outlook entry with an empty type and Gmail
            // has that address typed work, the entry ends up typed work.
            var list = act(gmail.EmailsWithRelations, outlook.EmailsWithRelations) as List<EmailItem>;
            var lst = Type == Constants.ContactType.Gmail ? EmailsWithRelations : contact.EmailsWithRelations;
            foreach (EmailItem email in lst)
            {
                EmailItem item = list.FirstOrDefault(x => x.Address == email.Address);
                if (item != null)
                {
                    item.Type = email.Type;
                }
            }
            // Both objects end up referring to the same list instance.
            EmailsWithRelations = contact.EmailsWithRelations = list;
        }

        public void MergeWithContact(GeneralContact contact)
        {
            // Each property is resolved by MergeRulesManager using both sides' LastModified times.
            // Each value is passed with the modification time of the side it came from.
            DateTime gmailTime = Type == Constants.ContactType.Gmail ? LastModified : contact.LastModified;
            DateTime outlookTime = Type == Constants.ContactType.Gmail ? contact.LastModified : LastModified;
            // The lambda captures the two times, so every field is resolved against the same pair
            // of timestamps.
            Func<object, object, object> act = (gmailProperty, outlookProperty) => MergeRulesManager.MergeObjects(gmailProperty, gmailTime, outlookProperty, outlookTime);
            ActWithAllProperties(contact, act);
        }

        /// <summary>
        /// Two contacts count as the same when the full names match exactly or when any e-mail
        /// matches ignoring case.
        /// </summary>
        public bool IsTheSameContact(GeneralContact contact)
        {
            // A null contact gives false.
            if (contact != null)
            {
                // An empty full name never counts as a match, so two unnamed contacts are not
                // joined by name.
                if (!String.IsNullOrEmpty(NameFull) && NameFull == contact.NameFull)
                {
                    return true;
                }
                foreach (string email in Emails)
                {
                    if (contact.Emails.Any(x => x.ToLower() == email.ToLower()))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #region Equals compare

        /// <summary>
        /// Compares field by field through ActWithAllProperties. isEqual is and-ed, so every field
        /// is still visited after a mismatch.
        /// </summary>
        public override bool Equals(object obj)
        {
            var contact = obj as GeneralContact;
            if (contact == null)
            {
                return false;
            }

            bool isEqual = true;
            Action<object, object> compare = (o1, o2) => { isEqual &= CompareItems(o1, o2); };

            ActWithAllProperties(contact, compare);

            return isEqual;
        }

        /// <summary>
        /// Two nulls are equal, and a null against a non-null is not. Strings, string lists and
        /// string dictionaries get their own rules, and anything else falls back to Equals on the
        /// first value.
        /// </summary>
        private bool CompareItems(object o1, object o2)
        {
            if (o1 == null && o2 == null)
            {
                return true;
            }

            if (o1 == null && o2 != null || o1 != null && o2 == null)
            {
                return false;
            }

            if (o1 is string && o2 is string)
            {
                // Outer whitespace and line-ending style are ignored, so " a\r\nb " equals "a\nb".
                // Case still matters.
                return (o1 as string).Trim().Replace("\r\n", "\n").Equals((o2 as string).Trim().Replace("\r\n", "\n"));
            }
            else if (o1 is List<string> && o2 is List<string>)
            {
                var l1 = o1 as List<string>;
                var l2 = o2 as List<string>;
                // Order is ignored: the counts must be equal and every item of the first list must
                // appear in the second. With duplicates, [x, x] and [x, y] count as equal, because
                // the counts match and both x's are found.
                if (l1.Count != l2.Count)
                {
                    return false;
                }

                foreach (string t in l1)
                {
                    if (!l2.Contains(t))
                    {
                        return false;
                    }
                }

                return true;
            }
            else if (o1 is Dictionary<string, string> && o2 is Dictionary<string, string>)
            {
                var l1 = o1 as Dictionary<string, string>;
                var l2 = o2 as Dictionary<string, string>;
                if (l1.Keys.Count != l2.Keys.Count)
                {
                    return false;
                }

                foreach (string t in l1.Keys)
                {
                    // Each key must exist on both sides, and the values for that key must be
                    // Equals.
                    if (!l2.Keys.Contains(t) || !l2[t].Equals(l1[t]))
                    {
                        return false;
                    }
                }

                return true;
            }
            return o1.Equals(o2);
        }

        #endregion Equals compare

        #region Relations

        /// <summary>
        /// Adds the weight to Score for each equal pair of values, and counts in PropertiesNumber
        /// each pair where both values are non-blank. A pair with one side blank affects neither.
        /// For example, equal first names and different last names give Score 1 and
        /// PropertiesNumber 2.
        /// </summary>
        public GeneralContactRelationInfo GetCompareInfo(GeneralContact contact)
        {
            GeneralContactRelationInfo returnValue = new GeneralContactRelationInfo();
            Action<string, string, int> compare = (thisString, contactString, weight) =>
            {
                if (!string.IsNullOrWhiteSpace(thisString) && !string.IsNullOrWhiteSpace(contactString))
                {
                    returnValue.Score += thisString == contactString ? weight : 0;
                    returnValue.PropertiesNumber += 1;
                }
            };

            compare(NameFirst, contact.NameFirst, 1);
            compare(NameLast, contact.NameLast, 2);
            compare(NameFull, contact.NameFull, 4);
            compare(PhoneMobile, contact.PhoneMobile, 8);
            compare(PhoneWork, contact.PhoneWork, 8);
            compare(PhoneHome, contact.PhoneHome, 8);
            compare(Company, contact.Company, 2);
            compare(JobTitle, contact.JobTitle, 2);
            compare(OutlookWeb, contact.OutlookWeb, 4);
            // Every address is compared with every address of the other contact, exactly and with
            // case, and each pair counts as one property. Two addresses against three add 6 to
            // PropertiesNumber and 8 to Score per exact match.
            foreach (string thisEmail in Emails)
            {
                foreach (string contactEmail in contact.Emails)
                {
                    compare(thisEmail, contactEmail, 8);
                }
            }

            return returnValue;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// For every pair across the two lists, the pair's score is offered to both contacts, since
        /// GetCompareInfo gives the same result in either order. Each contact keeps its best
        /// candidates so far in Relations. A tie on both Score and PropertiesNumber adds the
        /// candidate, while a higher score, or the same score over fewer compared properties,
        /// replaces them.
        /// </summary>
        public static void AddRelations(List<GeneralContact> firstContactsList, List<GeneralContact> secondContactsList, bool clearOldRelations = false)
        {
            // Without clearing, relations from an earlier call stay, and new candidates must equal
            // or beat them.
            if (clearOldRelations)
            {
                firstContactsList.ForEach((x) => x.Relations = new GeneralContactRelation());
                secondContactsList.ForEach((x) => x.Relations = new GeneralContactRelation());
            }

            Action<GeneralContact, GeneralContact, GeneralContactRelationInfo> setRelation = (desctinationContact, sourceContact, compareInfo) =>
            {
                if (compareInfo.Score == desctinationContact.Relations.CompareInfo.Score && compareInfo.PropertiesNumber == desctinationContact.Relations.CompareInfo.PropertiesNumber)
                {
                    desctinationContact.Relations.Contacts.Add(sourceContact);
                }
                else if (compareInfo.Score > desctinationContact.Relations.CompareInfo.Score || (compareInfo.Score == desctinationContact.Relations.CompareInfo.Score && compareInfo.PropertiesNumber < desctinationContact.Relations.CompareInfo.PropertiesNumber))
                {
                    // For example, against a best of Score 8 over 3 properties, a candidate with
                    // Score 8 over 2 replaces it, one with Score 8 over 3 joins it, and one with
                    // Score 8 over 4 is ignored.
                    desctinationContact.Relations = new GeneralContactRelation() { CompareInfo = compareInfo, Contacts = new List<GeneralContact>() { sourceContact } };
                }
            };

            foreach (GeneralContact first in firstContactsList)
            {
                foreach (GeneralContact second in secondContactsList)
                {
                    // Each pair is scored once, and the result is applied in both directions.
                    GeneralContactRelationInfo compareInfo = first.GetCompareInfo(second);
                    setRelation(first, second, compareInfo);
                    setRelation(second, first, compareInfo);
                }
            }
        }
        #endregion Relations

        public static int MinIdentityScore = 7;

        /// <summary>
        /// With no filter set, every contact passes. Otherwise a contact passes if the e-mail
        /// filter is on and it has any address, or if the phone filter is on and any of the seven
        /// numbers is non-empty.
        /// </summary>
        public bool IsContact(SyncSettings settings)
        {
            if (!settings.FilterContactsByEmail && !settings.FilterContactsByPhone)
            {
                return true;
            }

            bool isContact = false;
            if (settings.FilterContactsByEmail && EmailsWithRelations.Count > 0)
            {
                isContact = true;
            }

            if (settings.FilterContactsByPhone)
            {
                // The seven slots are checked in this order, and the loop stops at the first
                // non-empty one.
                var phoneNumbers = new List<string>();
                phoneNumbers.Add(PhoneCustom);
                phoneNumbers.Add(PhoneWork);
                phoneNumbers.Add(PhoneHome);
                phoneNumbers.Add(PhoneMobile);
                phoneNumbers.Add(PhoneHomeFax);
                phoneNumbers.Add(PhoneWorkFax);
                phoneNumbers.Add(PhonePager);
                foreach (string number in phoneNumbers)
                {
                    if (!string.IsNullOrEmpty(number))
                    {
                        isContact = true;
                        break;
                    }
                }
            }

            return isContact;
        }


        #region Properties

        public Shared.Constants.ContactType Type { get; set; }

        /// <summary>
        /// The Google Contact or Outlook ContactItem last read or written, as set by ReflectOther
        /// and UpdateOther.
        /// </summary>
        public object OriginalContact { get; set; }

        public string NamePrefix { get; set; }

        public string NameFirst { get; set; }

        public string NameMiddle { get; set; }

        public string NameLast { get; set; }

        public string NameSuffix { get; set; }

        /// <summary>
        /// Used for matching by IsTheSameContact and GetCompareInfo and shown by DisplayName.
        /// UpdateName writes back only the five name parts.
        /// </summary>
        public string NameFull { get; set; }

        /// <summary>
        /// Bare addresses used for matching, comparing and merging.
        /// </summary>
        public List<string> Emails { get; set; }

        public List<EmailItem> EmailsWithRelations { get; set; }

        public GeneralAddress AddressHome { get; set; }

        public GeneralAddress AddressWork { get; set; }

        public GeneralAddress AddressOther { get; set; }

        public string PhoneMobile { get; set; }

        public string PhoneWork { get; set; }

        public string PhoneHome { get; set; }

        public string PhoneWorkFax { get; set; }

        public string PhoneHomeFax { get; set; }

        public string PhonePager { get; set; }

        public string PhoneCustom { get; set; }

        public Image Picture { get; private set; }

        public DateTime LastModified { get; set; }
        
        public string Notes { get; set; }
        
        public DateTime Anniversary { get; set; }
        
        public string Nickname { get; set; }
        
        public string FileAs { get; set; }
        
        public DateTime CreationTime { get; set; }
        
        /// <summary>
        /// Held as text: in ShortDateFormat on the Outlook side and as the Google birthday string
        /// on the other. MinDateInShortFormat means unset.
        /// </summary>
        public string Birthday { get; set; }
        
        public string Company { get; set; }
        
        public string JobTitle { get; set; }

        private string mID = string.Empty;
        /// <summary>
        /// On assignment, every '/base/' segment is rewritten to '/full/', so an ID ending in
        /// '/base/abc' is stored ending in '/full/abc'. IDs without that segment are stored
        /// unchanged.
        /// </summary>
        public string ID
        {
            get
            {
                return mID;
            }
            set
            {
                mID = value.Replace("/base/", "/full/");
            }
        }

        public List<IMItem> IMs { get; set; }

        public List<WebItem> Web { get; set; }

        /// <summary>
        /// The address of the IM entry typed Outlook. It is the value merged for Outlook's single
        /// IM field and written back there by UpdateOther.
        /// </summary>
        public string OutlookIM { get; set; }

        public string OutlookWeb { get; set; }

        /// <summary>
        /// NameFull wins whenever it is not null. Both constructors set it to at least an empty
        /// string, so the first-plus-last fallback applies only if NameFull is later set to null.
        /// For example, first A and last B give "A B", and first A alone gives "A".
        /// </summary>
        public string DisplayName
        {
            get
            {
                return NameFull ?? (NameFirst ?? "") + (string.IsNullOrEmpty(NameLast) ? "" : " ") + (NameLast ?? "");
            }
        }

        /// <summary>
        /// Joins the non-empty first and last names with a space and lowercases the result, so
        /// first "X" with an empty last name gives "x".
        /// </summary>
        public string ShortName
        {
            get
            {
                return string.Join(" ", (new List<string>() { NameFirst, NameLast }).Where(x => !string.IsNullOrEmpty(x))
                        .ToArray()).ToLower();
            }
        }

        /// <summary>
        /// The best matches from the other list, as filled by AddRelations.
        /// </summary>
        public GeneralContactRelation Relations { get; set; }

        #endregion Properties
    }
}
