/*
 * Walks the properties of two contacts in a fixed order and hands each pair of values to a
 * caller-supplied callback, so one routine can serve any pairwise operation over a contact. When
 * one contact is Google and the other is not, the walk picks which side's value goes first, and it
 * asks MergeRulesManager which side wins using each side's LastModified. A false result from the
 * callback ends the walk at the checked steps; other steps ignore it, so the step order decides
 * what is still visited after a mismatch. GetAddressKeyword chooses a single value from a
 * Google-side list to set against one Outlook field.
 */
using Shared.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OutlookGmailSync.Interfaces;
using Shared.Interface;
using OutlookGmailSync.Managers;
using Shared.Constants;
using Shared.Extensions;
using Ionic.Zip;

namespace OutlookGmailSync.Core
{
    public partial class GeneralContact : SyncObject, IGeneralItem
    {
        /// <summary>
        /// this.Anniversary, this.Birthday - Outlook's all number datetimeformat always is Dec 31, 1600 5:00 PM at empty birthday
        /// or Sep 13, 2013 2:48 PM at when birthday entered AND Google's is Tue Sep 9 00:01:00 PST 2014, DateTime.MinValue at empty birthday.
        /// contact.Anniversary, contact.Birthday - Outlook's all number datetimeformat always is Dec 31, 1600 5:00 PM at empty birthday
        /// or Sep 13, 2013 2:48 PM at when birthday entered AND Google's is Tue Sep 9 00:01:00 PST 2014, DateTime.MinValue at empty birthday.
        /// "Date" is "9/13/2016", "Tue Sep 9 00:01:00 PST 2014"
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="act"></param>
        private void ActWithAllProperties(GeneralContact contact, Func<object, object, bool> act)
        {
            // When both contacts have the same Type, these defaults stay in place: content stays
            // BusinessAndPersonal and both timestamps stay MinValue.
            var content = ContactType.BusinessAndPersonal;
            var dConmodified = DateTime.MinValue;
            var dExmodified = DateTime.MinValue;
            
            // detect type and merge content
            if (Type != contact.Type)
            {
                var sGui = ContactType.Google.ToString();
                var sOui = ContactType.Outlook.ToString();
                // dConmodified always holds the Google side's LastModified and dExmodified holds
                // the other side's, whichever of the two objects this is.
                dConmodified = (Type == ContactType.Google) ? LastModified : contact.LastModified;
                dExmodified = (Type != ContactType.Google) ? LastModified : contact.LastModified;
                // The merge result is parsed as a ContactType name; if parsing fails, TryParse
                // sets content to the enum's zero value.
                Enum.TryParse(MergeRulesManager.MergeObjects(sGui, dConmodified, sOui, dExmodified) as string, out content);
            }
            // delta is the Google-side contact and accur the other one; if both have the same
            // Type, these fall back to this and contact depending on whether that Type is Google.
            GeneralContact delta = (Type == ContactType.Google) ? this : contact; 
            GeneralContact accur = (Type != ContactType.Google) ? this : contact; 

            if (MergeRulesManager.SyncContactsFileAsField)
            {
                if (!act(FileAs, contact.FileAs))
                {
                    return;
                }
            }
            // first of all email addresses - it is too sensitive to email issues, the process will be stoped
            if (!act(EmailDistinctKeys, contact.EmailDistinctKeys))
            {
                // Email keys are checked before anything else, so a mismatch here stops the walk
                // before any name, address or phone is visited.
                return;
            }

            // Outlook for Mac 2016/Outlook 2016 for Win - fix Google incorrect email during first Sync operation
            if (Type != contact.Type && EmailsHaveIncorrectFormat != contact.EmailsHaveIncorrectFormat)
            {
                // will takes the Google side's flag and whill the Outlook side's; when the merge
                // returns true, the callback gets these two differing values and the walk ends.
                var will = (Type == ContactType.Google) ? EmailsHaveIncorrectFormat : contact.EmailsHaveIncorrectFormat;
                var whill = (Type == ContactType.Outlook) ? EmailsHaveIncorrectFormat : contact.EmailsHaveIncorrectFormat;
                if ((bool)MergeRulesManager.MergeObjects(will, dConmodified, whill, dExmodified))
                {
                    act(will, whill);
                   return; 
                } 
            }

            // simple group replace objects like strings and numbers
            act(NameFirst, contact.NameFirst);
            act(NameLast, contact.NameLast);
            act(NamePrefix, contact.NamePrefix);
            act(NameMiddle, contact.NameMiddle);
            // Only the suffix result is checked; mismatches in the first, last, prefix and middle
            // names are passed to the callback but do not end the walk.
            if (!act(NameSuffix, contact.NameSuffix))
            {
                return;
            }
            // merge addresses
            if (Type != contact.Type && AddressAll.Count >= 3 && contact.AddressAll.Count >= 3)
            {
                // Each Outlook-side address is looked up by Equals in the Google side's list; if
                // none matches, the callback receives null as the second value.
                List<GeneralAddress> whoToAdd = (Type == ContactType.Outlook) ? AddressAll : contact.AddressAll;
                List<GeneralAddress> whoContent = (Type == ContactType.Google) ? AddressAll : contact.AddressAll;
                foreach (GeneralAddress oAddress in whoToAdd)
                {
                    if (!act(oAddress, whoContent.FirstOrDefault((a) => {return a.Equals(oAddress);})))
                    {
                        return;
                    }
                }
            }
            else
            {
                // In the other case the address counts are compared first, and then each non-empty
                // address of this contact is matched against contact's list.
                if (!act(AddressAll.Count, contact.AddressAll.Count))
                {
                    return;
                }
                foreach (var gAddress in AddressAll)
                {
                    if (!gAddress.IsEmpty() && !act(gAddress, contact.AddressAll.FirstOrDefault((a) => {return a.Equals(gAddress);})))
                    {
                        return;
                    }
                }
            }         
            if (MergeRulesManager.BypassPhoneType)
            {
                // The second argument is always true, so the callback sets the equality result
                // against true.
                var flag = GeneralPhone.IsEquals(Phones, contact.Phones, Type != contact.Type);
                if (!act(flag, flag || !flag))
                {
                    return;
                }
            }
            else
            {
                bool flag = true;
                var flag2 = true;
                // The by-type comparison is used only across types, only when Outlook won the
                // merge, and only when each side has as many typed numbers as unique numbers;
                // otherwise only the unique number values are compared.
                if (Type != contact.Type && content == ContactType.Outlook && !(PhoneNumbersByType.Count != PhoneAllUniqueNumbers.Count || contact.PhoneNumbersByType.Count != contact.PhoneAllUniqueNumbers.Count))
                {
                    flag = GeneralPhone.IsEquals(PhoneNumbersByType, contact.PhoneNumbersByType, Type != contact.Type);
                    flag2 = false;
                }
                if (flag2)
                {
                    flag = GeneralPhone.IsEquals(PhoneAllUniqueNumbers.Values.ToList(), contact.PhoneAllUniqueNumbers.Values.ToList(), Type != contact.Type);
                }
                if (!act(flag, (flag || !flag))) {
                    return;
                }
            }
            act(Nickname, contact.Nickname);
            if (MergeRulesManager.SyncBirthdays && !(HasBadFormattedAnniversary || contact.HasBadFormattedAnniversary)) {
                // Only the Date part is passed on, so time-of-day differences between the two
                // platforms' stored values are ignored.
                act(Anniversary.Date, contact.Anniversary.Date);
            }
            else if (content == accur.Type && DateTimeExtensions.IsValidDateTime(accur.Anniversary) && !Compare.CompareItems(accur.Anniversary.Date, delta.Anniversary.Date, false, false, true))
            {
                // Even without birthday sync, the anniversary is still compared when the
                // non-Google side won the merge, holds a valid date and differs from the Google
                // side.
                act(Anniversary.Date, contact.Anniversary.Date); 
            }
            if (MergeRulesManager.SyncBirthdays && !(HasBadFormattedBirthday || contact.HasBadFormattedBirthday))
            {
                act(Birthday.Date, contact.Birthday.Date);
            }
            else if (content == accur.Type && DateTimeExtensions.IsValidDateTime(accur.Birthday) && !Compare.CompareItems(accur.Birthday.Date, delta.Birthday.Date, false, false, true))
            {
                act(Birthday.Date, contact.Birthday.Date);
            }
            act(Company, contact.Company);
            // A JobTitle mismatch ends the walk, but a Company mismatch does not.
            if (!act(JobTitle, contact.JobTitle))
            {
                return;
            }
            // When both contacts are Google, no IM value is compared at all.
            if (Type == contact.Type && Type != ContactType.Google)
            {
                act(OutlookIM, contact.OutlookIM);
            }
            else if (Type != contact.Type)
            {
                var item = (Type == ContactType.Outlook) ? OutlookIM : contact.OutlookIM;
                // The Outlook side's IM is set against a value chosen from the Google side's IM
                // list, preferring an entry typed "outlook".
                var sAddress = GetAddressKeyword(Type == ContactType.Google ? IMs : contact.IMs, item, "outlook");
                act(item, sAddress); 
            }
            // HomePageBusiness
            if (Type == contact.Type && Type != ContactType.Google)
            {
                act(HomePageBusiness, contact.HomePageBusiness);
            }
            else if (Type != contact.Type)
            {
                var item = (Type == ContactType.Outlook) ? HomePageBusiness : contact.HomePageBusiness;
                var sAddress = GetAddressKeyword(Type == ContactType.Google ? Web : contact.Web, item, "outlook");
                act(item, sAddress); 
            }
            // Null spouses are turned into empty strings so that a null value and an empty one
            // match.
            if (!(act(Spouse ?? string.Empty, contact.Spouse ?? string.Empty) && act(Children, contact.Children)))
            {
                return;
            }
            if (!(act(Notes, contact.Notes)))
            {
                return;
            }
			// Check pictures states (conditions)
			if (MergeRulesManager.SyncPictures && this.IsAllowedToSyncPicture && contact.IsAllowedToSyncPicture)
            {
                if (Type == contact.Type)
                {
                    // read:picture hash or  picture and profile flag
                    act(string.IsNullOrEmpty(PictureHash), string.IsNullOrEmpty(contact.PictureHash));
                    act(IsProfilePicture, contact.IsProfilePicture);
                    return;
                }

                // From Google
                // Workaround. Google Person pictures are readonly. Google Picture Uri not available for Outlook profile pictures. There are no sync possible.
                var bd = false;
                if (IsProfilePicture || contact.IsProfilePicture)
                {
                    // The readonly path applies only when the Google side has a profile picture
                    // Uri and the other side has no picture; bd becomes true only if the merge
                    // returns null for the two hashes.
                    if (delta.PictureUri != null || accur.Picture != null)
                    {
                        if (delta.PictureUri == null || accur.Picture == null)
                        {
                            // one of items has no Uri  of Image is not present
                            // detect who has Uri and who has Image
                            if (delta.IsProfilePicture && delta.PictureUri != null && accur.Picture == null)
                            {
                                bd = MergeRulesManager.MergeObjects(delta.PictureHash, delta.LastModified, accur.PictureHash, accur.LastModified) == null;
                                if (bd)
                                {
                                    ExceptionAgregator.AddLogEvent(string.Format("... Warning: skip to check and try to delete Google Person picture, profile picture comes from the Person account ({0}).", (object)delta.DisplayName), true);
                                    delta.IsReadonlyPicture = true;
                                }
                            }
                        }
                    }
                }
                if (!bd)
                {
                    // if picture present
                    var cgAuthor = (content == delta.Type);
                    var oaAuthor = (content == accur.Type);
                    // This is true when the hash differs from the original stored under the
                    // contact's ID; if the original map is null, it is true unless PictureHash is
                    // also null.
                    var gaAutjorHash = (delta.PicturesHashOriginal?.GetOrDefault(delta.ID) != delta.PictureHash);
                    var oaHash = (accur.PicturesHashOriginal?.GetOrDefault(accur.ID) != accur.PictureHash);
                    // The left operand reduces to delta.PictureUri != null, so picAdd is true when
                    // exactly one side has a picture, e.g. Google Uri present and no Outlook
                    // picture.
                    var picAdd = ((delta.IsProfilePicture && delta.PictureUri != null) || delta.PictureUri != null) ^ (accur.Picture != null);
                    var picremove = (bool)( accur.Picture == null );
                    var ch = (cgAuthor && (gaAutjorHash || oaHash || (picAdd && picremove)));
                    var ch1 = (oaAuthor && (gaAutjorHash || oaHash || (picAdd && !picremove)));
                    var ch2 = (oaAuthor && picAdd && picremove);
                    var ch3 = (cgAuthor && picAdd && !picremove);

                    // Any authorship/change combination reports a difference as the fixed pair
                    // true/false, not as the picture values themselves.
                    if (ch || ch1 || ch2 || ch3)
                    {
                       act(true, false);
                    }
                }
               
            }
        }

        /// <summary>
        /// Returns email Address value by Type predicate, predicate Outlook value or email Address that are marked as "work"
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="lstAddress"></param>
        /// <param name="sOutlook"></param>
        /// <param name="rel">string predicate to sureify the address</param>
        /// <returns></returns>
        private static string GetAddressKeyword<T>(List<T> lstAddress, string sOutlook, string rel = "outlook")
        {
            // Each element type must expose public properties named Type and Address, because they
            // are read by name through reflection.
            string result = string.Empty;
            // no email addresses. simply return the String.Empty
            if (lstAddress.Count == 0)
            {
                return result;
            }
            // simple we want to find other
            var address = (lstAddress.FirstOrDefault(x => (x.GetType().GetProperty("Type").GetValue(x, null) as string ?? string.Empty).ToLower().Trim().Equals(rel.ToLower().Trim())));
            if (address != null) {
                result = address.GetType().GetProperty("Address").GetValue(address, null) as string ?? string.Empty;
            }
            // then we want to detect current Outlook value
            if (string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(sOutlook))
            {
                // Example: with entries (home, a) and (work, b) and sOutlook "b", no entry is
                // typed "outlook", so this step returns "b".
                address = (lstAddress.FirstOrDefault(x => (x.GetType().GetProperty("Address").GetValue(x, null) as string ?? string.Empty).ToLower().Trim().Equals(sOutlook.ToLower().Trim())));
                if (address != null) {
                    result = address.GetType().GetProperty("Address").GetValue(address, null) as string ?? string.Empty;
                }
            }
            // current Outlook value not detected, we detect "work" value
            if (string.IsNullOrEmpty(result))
            {
                address = (lstAddress.FirstOrDefault(x => (x.GetType().GetProperty("Type").GetValue(x, null) as string ?? string.Empty).ToLower().Trim().Equals("work".ToLower().Trim())));
                if (address != null) {
                    result = address.GetType().GetProperty("Address").GetValue(address, null) as string ?? string.Empty;
                }
            }
            // last previous stages is failed, return first email Value
            if (string.IsNullOrEmpty(result) && lstAddress.Count > 0)
            {
                // Reached only when no earlier step produced a non-empty value; a null Address
                // still gives an empty string.
                address = lstAddress[0];
                result = address.GetType().GetProperty("Address").GetValue(address, null) as string ?? string.Empty;
            }
            return result;
        }
    }
}
