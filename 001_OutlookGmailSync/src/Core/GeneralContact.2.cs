/*
 * Fills this contact's e-mail lists from one of four sources: a legacy Google contact, a People
 * API person, an Outlook or Redemption contact (or the MAPI object in mMapiContact), or one row of
 * a raw property array. Each branch writes trimmed addresses into Emails and address/type pairs
 * into EmailsWithRelations. The shared tail then adds lowercased, well-formed addresses to
 * EmailDistinctKeys and flags and logs any malformed ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Google.Contacts;
using Shared;
using Shared.ExtMAPI;
using Google.GData.Extensions;
using Google.Apis.PeopleService.v1;
using Google.Apis.PeopleService.v1.Data;
using Shared.Core;
using OutlookGmailSync.Interfaces;

namespace OutlookGmailSync.Core
{
    public partial class GeneralContact : SyncObject, IGeneralItem
    {
        /// <summary>
        /// The branch is chosen by the runtime type of cont. nRow is read only when cont is an
        /// Array. The Outlook branch is also taken whenever mMapiContact is set, whatever cont is.
        /// </summary>
        private void ReflectEmail <T>(T cont, int nRow = 0) 
        {
            // The relation comes from Rel first, then Label, else the default "other" URI. For
            // example, Rel null and Label "Work" gives "Work".
            if(cont is Google.Contacts.Contact) {
                Google.Contacts.Contact gmailContact = cont as Google.Contacts.Contact;

                Emails.Clear();
                EmailsWithRelations.Clear();

                foreach (EMail email in gmailContact.Emails) {
                    string strRelation = "http://schemas.google.com/g/2005#other";
                    if (email.Rel != null) {
                        strRelation = email.Rel;
                    } else if (!string.IsNullOrEmpty(email.Label)) {
                        strRelation = email.Label;
                    }

                    if(Emails.Contains(email.Address.Trim())) {
                        continue;
                    }

                    Emails.Add(email.Address.Trim());
                    EmailsWithRelations.Add(new EmailItem() 
                    { 
                        Address = email.Address.Trim(), 
                        Type = strRelation 
                    });
                }
            } else if (cont is Google.Apis.PeopleService.v1.Data.Person) {
                Google.Apis.PeopleService.v1.Data.Person googlePersonContact = cont as Google.Apis.PeopleService.v1.Data.Person;

                // Emails is replaced with a fresh list rather than cleared.
                Emails = new List<string>();

                // A person with no addresses has a null EmailAddresses, so it is skipped and
                // leaves Emails empty.
                if (googlePersonContact.EmailAddresses != null) {
                    foreach (EmailAddress email in googlePersonContact.EmailAddresses) {
                        if (Emails.Contains(email.Value.Trim())) {
                            continue;
                        }

                        string strRelation = "http://schemas.google.com/g/2005#other";
                        if (!string.IsNullOrEmpty(email.Type)) {
                            strRelation = email.Type;
                        }

                        Emails.Add(email.Value.Trim());
                        EmailsWithRelations.Add(new EmailItem() 
                        { 
                            Address = email.Value.Trim(), 
                            Type = strRelation 
                        });
                    }
                }
            } else if ((cont is Microsoft.Office.Interop.Outlook.ContactItem) || (cont is Redemption.RDOContactItem) || (mMapiContact != null)) {
                // dtWatchEmails, when present, times only this Outlook/MAPI branch and is stopped
                // after the slot loop.
                if(dtWatchEmails != null) {
                    dtWatchEmails.Start();
                }

                // The dynamic binding lets the same property names resolve on both the interop
                // ContactItem and the RDOContactItem at runtime.
                dynamic outlookContact = cont;

                Emails.Clear();
                EmailsWithRelations.Clear();

                // With mMapiContact set, each value is read from it by property number, not from
                // cont.
                string strEmail1 = mMapiContact != null ? ExtMAPIWrapper.GetPropertyAsString(mMapiContact, 8, null) : outlookContact.Email1Address;
                string strEmail2 = mMapiContact != null ? ExtMAPIWrapper.GetPropertyAsString(mMapiContact, 9, null) : outlookContact.Email2Address;
                string strEmail3 = mMapiContact != null ? ExtMAPIWrapper.GetPropertyAsString(mMapiContact, 10, null) : outlookContact.Email3Address;

                string strEmail1Type = mMapiContact != null ? ExtMAPIWrapper.GetPropertyAsString(mMapiContact, 65, null) : outlookContact.Email1AddressType;
                string strEmail2Type = mMapiContact != null ? ExtMAPIWrapper.GetPropertyAsString(mMapiContact, 66, null) : outlookContact.Email2AddressType;
                string strEmail3Type = mMapiContact != null ? ExtMAPIWrapper.GetPropertyAsString(mMapiContact, 67, null) : outlookContact.Email3AddressType;

                // In the MAPI path, each slot's entry ID and extra value go with its address and
                // type to GetOutlookAddressByEntryID, whose result replaces that slot's address.
                if (mMapiContact != null) {
                    string eid1 = ExtMAPIWrapper.GetPropertyAsString(mMapiContact, 62, null);
                    string eid2 = ExtMAPIWrapper.GetPropertyAsString(mMapiContact, 63, null);
                    string eid3 = ExtMAPIWrapper.GetPropertyAsString(mMapiContact, 64, null);

                    string adt1 = ExtMAPIWrapper.GetPropertyAsString(mMapiContact, 68, null);
                    string adt2 = ExtMAPIWrapper.GetPropertyAsString(mMapiContact, 69, null);
                    string adt3 = ExtMAPIWrapper.GetPropertyAsString(mMapiContact, 70, null);

                    strEmail1 = this.GetOutlookAddressByEntryID(outlookContact, AddressType.Email1, strEmail1, strEmail1Type, eid1, adt1);
                    strEmail2 = this.GetOutlookAddressByEntryID(outlookContact, AddressType.Email2, strEmail2, strEmail2Type, eid2, adt2);
                    strEmail3 = this.GetOutlookAddressByEntryID(outlookContact, AddressType.Email3, strEmail3, strEmail3Type, eid3, adt3);
                }

                // Email1, Email2, Email3
                int nEmailIndex = 1;
                List<string> emails = new List<string>();
                emails.Add(strEmail1);
                emails.Add(strEmail2);
                emails.Add(strEmail3);

                foreach (string email in emails) {
                    if (!string.IsNullOrEmpty(email) && !Emails.Contains(email.Trim())) {
                        Emails.Add(email.Trim());
                        EmailsWithRelations.Add(new EmailItem() 
                        { 
                            Address = email.Trim(), 
                            Type = string.Format("Email{0}Address", nEmailIndex) 
                        });
                    }
                    nEmailIndex ++;                
                }

                if (dtWatchEmails != null) {
                    dtWatchEmails.Stop();
                }
            } else if (cont is Array) {
                // Reads the three address properties from row nRow of the property table.
                // Non-empty values are added as read, untrimmed, with an empty Type.
                Array arrProps = cont as Array;

                Emails = new List<string>();
                
                var emails = new List<string>();
                emails.Add(ExtMAPIWrapper.GetPropertyAsString(arrProps, nRow, 8));
                emails.Add(ExtMAPIWrapper.GetPropertyAsString(arrProps, nRow, 9));
                emails.Add(ExtMAPIWrapper.GetPropertyAsString(arrProps, nRow, 10));

                foreach (string email in emails) {
                    if (!string.IsNullOrEmpty(email)) {
                        Emails.Add(email);
                        EmailsWithRelations.Add(new EmailItem() 
                        { 
                            Address = email, 
                            Type = "" 
                        });
                    }
                }
            }

            // Distinct e-mails
            EmailDistinctKeys.AddRange(Emails.Select(x => x.ToLower()).Where(x => !string.IsNullOrEmpty(x) && IsMailAddressInRecognizedFormat(x)).Distinct());

            // Try to catch emails with incorrect formatting
            foreach (string strEmailIncorrectFormat in Emails.Where(x => !string.IsNullOrEmpty(x) && !IsMailAddressInRecognizedFormat(x))) {
                // Any address that fails IsMailAddressInRecognizedFormat sets
                // EmailsHaveIncorrectFormat, which stays set once set. It is also logged with the
                // contact's Type and NameFull, and newlines are escaped so the warning stays on
                // one log line.
                EmailsHaveIncorrectFormat = true;
                ExceptionAgregator.AddLogEvent(String.Format("WARNING: e-mail address is not valid - \"{0}\", {1}, {2}", strEmailIncorrectFormat.Replace(Environment.NewLine, "\\r\\n"), Type, NameFull), true);
            }
        }
    }
}
