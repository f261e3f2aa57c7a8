/*
 * Resolves an e-mail address for one of a contact's three Outlook e-mail slots by trying several
 * sources in a fixed order and returning the first address in a recognized format. It prefers the
 * stored original address, then the MAPI address. If the MAPI address is not recognized, it first
 * tries to recover it from the entry ID through the Extended MAPI wrapper, then asks Redemption
 * for that slot's SMTP address. Later steps may go through Outlook session recipient and Exchange
 * user objects, then fall back to the COM EmailNAddress property or the trimmed original address.
 * COM objects are released in finally blocks, and a deferred action reports unresolved cases
 * through ExceptionAgregator.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;

using Microsoft.Office.Interop.Outlook;

using Google;
using Google.Apis.Util;
using Google.Apis.Util.Store;
using Google.Apis.PeopleService.v1;
using Google.Apis.PeopleService.v1.Data;

using OutlookGmailSync;
using OutlookGmailSync.Core;
using OutlookGmailSync.Core.Processes;
using OutlookGmailSync.Interfaces;
using OutlookGmailSync.Managers;
using OutlookGmailSync.Wrappers;
using Shared;
using Shared.Core;
using Shared.ExtMAPI;
using Shared.Managers;
using Shared.Wrappers;
using GChatMovementHistory = DBWrapper.GChatMovementHistory;
using RDOContactItem = Redemption.RDOContactItem;
using Exception = System.Exception;
using Action = System.Action;
using Factory.Outlook.Primitives;
using Newtonsoft.Json;

namespace OutlookGmailSync.Core
{
    public partial class GeneralContact : SyncObject, IGeneralItem
    {
        /// <summary>
        /// The contact is dynamic so that both Outlook ContactItem objects and other COM wrappers
        /// can be passed. lEmail selects the slot (Email1, Email2 or Email3) and picks both the
        /// Redemption property and the COM property read later.
        /// </summary>
        private string GetOutlookAddressByEntryID(dynamic contact, AddressType lEmail, string sMAPIMail, string sEmailAddressType, string sMAPIOriginalMail, string sEmailEntryID)
        {
            // With no address, original address, type or entry ID there is nothing to resolve, so
            // an empty string is returned without touching any COM object.
            if (string.IsNullOrEmpty(sMAPIMail) && string.IsNullOrEmpty(sMAPIOriginalMail) && string.IsNullOrEmpty(sEmailAddressType) && string.IsNullOrEmpty(sEmailEntryID))
                return string.Empty;
            string sEmailRecipientAddress = string.Empty;
            // These copies keep the caller's original inputs for the log messages, because
            // sMAPIMail, sEmailAddressType and sEmailEntryID may be replaced further down.
            string sPidLidEmailEmailAddress = sMAPIMail;
            string sPidLidEmailAddressType = sEmailAddressType;
            string sEmailOriginalDisplayName = sMAPIOriginalMail;
            string sdispidEmailOriginalEntryID = sEmailEntryID;
            string sProviderUID = string.Empty;
            string sFormatOfStringFields = string.Empty;
            List<string> listOfStringFields = null;
            // Format checks are taken once up front; fRecipientMAPIMailCorrect is set to true
            // again if the entry ID lookup finds a valid address.
            bool fRecipientMAPIMailCorrect = IsMailAddressInRecognizedFormat(sMAPIMail);
            bool fRecipientMAPIOriginalMailCorrect = IsMailAddressInRecognizedFormat(sMAPIOriginalMail);
            bool fEntryIDEMPY = string.IsNullOrEmpty(sEmailEntryID);
            
            // The entry ID lookup runs only when an entry ID exists and the MAPI address is not
            // already usable, for example an address of type EX that is not in SMTP form.
            if (!fEntryIDEMPY && !fRecipientMAPIMailCorrect)
            {
                listOfStringFields = ExtMAPIWrapper.GetRecipientDataFromEntryID(sEmailEntryID); // Try to obtained by EmailEntryID
                // The lookup result is read by position: provider UID, display name, address type,
                // address, and a format string. Any missing position becomes an empty string, so a
                // null or short list never throws here.
                sProviderUID = listOfStringFields != null && listOfStringFields.Count > 0 ? listOfStringFields[0] : string.Empty;
                string pidLidEmailDisplayName = listOfStringFields != null && listOfStringFields.Count > 1 ? listOfStringFields[1] : string.Empty;
                string pidLidEmailAddressType = listOfStringFields != null && listOfStringFields.Count > 2 ? listOfStringFields[2] : string.Empty;
                string pidLidEmailEmailAddress = listOfStringFields != null && listOfStringFields.Count > 3 ? listOfStringFields[3] : string.Empty;
                sFormatOfStringFields = listOfStringFields != null && listOfStringFields.Count > 4 ? listOfStringFields[4] : string.Empty;

                // The recovered address is used only if it passes the same format check as the
                // other candidates.
                if (!string.IsNullOrEmpty(pidLidEmailEmailAddress) && IsMailAddressInRecognizedFormat(pidLidEmailEmailAddress))
                {
                    // When all three text inputs were empty, the address was only reachable
                    // through the entry ID, so this case is logged as a warning.
                    if (string.IsNullOrEmpty(sMAPIMail) && string.IsNullOrEmpty(sMAPIOriginalMail) && string.IsNullOrEmpty(sEmailAddressType))
                        ExceptionAgregator.AddLogEvent(string.Format("WARNING OUTLOOK E_MAIL: hiden address found by EmailEntryID ({4}): - \"{0}\", \"{1}\", \"{2}\", \"{3}\"",
                            lEmail, sProviderUID, pidLidEmailAddressType, pidLidEmailEmailAddress, DisplayName), true);
                    // Replacing the MAPI address and type lets the fRecipientMAPIMailCorrect
                    // branch below return the recovered address.
                    sMAPIMail = pidLidEmailEmailAddress;
                    sEmailAddressType = pidLidEmailAddressType;
                    fRecipientMAPIMailCorrect = true;
                }
            }

            // Null type and null original address are normalized so the ToUpper and Contains calls
            // below cannot throw on null.
            sEmailAddressType = sEmailAddressType == null ? string.Empty : sEmailAddressType;
            sMAPIOriginalMail = sMAPIOriginalMail == null ? string.Empty : sMAPIOriginalMail.Trim();
            bool fAddressTypeEMPTY = string.IsNullOrEmpty(sEmailAddressType);
            // These are substring tests, so a type of "EX" sets the Exchange flag and "SMTP" sets
            // the SMTP flag. Any other type string that contains "EX" also counts as Exchange.
            bool fAddressTypeEXCHANGE = sEmailAddressType.ToUpper().Contains("EX");
            bool fAddressTypeSMTP = sEmailAddressType.ToUpper().Contains("SMTP");

            if (fRecipientMAPIOriginalMailCorrect)
                return GetWellFormatedMailAddress(sMAPIOriginalMail);
            if (fRecipientMAPIMailCorrect)
                return GetWellFormatedMailAddress(sMAPIMail);
            // With both addresses and the entry ID empty but a type of SMTP or EX present, the
            // remaining sources have nothing to work from, so an empty string is returned.
            if (string.IsNullOrEmpty(sMAPIMail) && string.IsNullOrEmpty(sMAPIOriginalMail) && fEntryIDEMPY && (fAddressTypeSMTP || fAddressTypeEXCHANGE) && !fAddressTypeEMPTY)
                return string.Empty;
            // Without an address, entry ID or type there is also nothing to look up.
            if (string.IsNullOrEmpty(sMAPIMail) && fEntryIDEMPY && fAddressTypeEMPTY)
                return string.Empty;

            // Redemption is consulted only when a session exists and the class supplies a delegate
            // that maps the contact ID to an RDO item.
            if (RedemptionWrapper.RDOSession != null && getRDOItemFromCollection != null)
            {
                RDOContactItem rdoContact = null;
                try {
                    rdoContact = (RDOContactItem)getRDOItemFromCollection(ID);
                    string sResultAddress = string.Empty;
                    if (rdoContact != null)
                    {
                        // The slot picks the matching SmtpAddress property; any other AddressType
                        // value leaves sResultAddress empty, and the method moves on to the next
                        // source.
                        if (lEmail == AddressType.Email1)
                            sResultAddress = rdoContact.Email1SmtpAddress;
                        else if (lEmail == AddressType.Email2)
                            sResultAddress = rdoContact.Email2SmtpAddress;
                        else if (lEmail == AddressType.Email3)
                            sResultAddress = rdoContact.Email3SmtpAddress;
                    
                        // A Redemption result is used only if it is non-empty and in a recognized
                        // format; anything else falls through to the next source.
                        if (!string.IsNullOrEmpty(sResultAddress) && IsMailAddressInRecognizedFormat(sResultAddress))
                        {
                            ExceptionAgregator.AddLogEvent(string.Format("INFO OUTLOOK E_MAIL: address found by RDO: - \"{0}\", \"{1}\", \"{2}\", \"{3}\"",
                                sPidLidEmailEmailAddress, sPidLidEmailAddressType, sEmailOriginalDisplayName, sResultAddress), true);
                            return GetWellFormatedMailAddress(sResultAddress);
                        }
                    }
                }
                catch (Exception ex) { }
                finally {
                    // The RDO contact is released whether or not an address was found or an
                    // exception was raised inside the try.
                    InteropMarshal.ReleaseComObject<RDOContactItem>(ref rdoContact, true, true);
                }
            }

            // These values feed SetFinalLog and are updated step by step, so the log shows the
            // last action tried and why it stopped.
            string sResultMessage = "Successfully";
            string sLastAction = "Successfully";
            string sGetWayMessage = "Using EmailEntryID and Recipient";
            bool fObtaineLogged = false;
            bool fException = false;
            bool fUseRecipients = true;
            fUseRecipients = false;
            sResultMessage = "Skip get SMPT address for Exchange User by session Recipients table.";
            // The logging lambda captures the local variables and reads their values when it runs,
            // not when it is created. fObtaineLogged makes it write at most once, and it is
            // skipped when an exception was already logged.
            Action SetFinalLog = () =>
                {
                    if (fObtaineLogged || fException)
                        return;
                    fObtaineLogged = true;

                    string sMessage = string.Format("GetOutlookAddressByEntryID Warning.{0}Address Type: {1}{0}NameFull: {2}{0}PidLidEmailAddressType: {3}{0}PidLidEmailEmailAddress: {4}{0}EmailOriginalDisplayName: {5}{0}dispidEmailOriginalEntryID: {6}{0}FormatOfStringFields: {7}{0}ProviderUID: {8}",
                        Environment.NewLine, lEmail, NameFull, sPidLidEmailAddressType, sPidLidEmailEmailAddress, sEmailOriginalDisplayName, sEmailEntryID, sFormatOfStringFields, sProviderUID);

                    // The extra block indexes the format arguments by position, so its
                    // placeholders refer to entries further along the argument list and must be
                    // kept in the same order.
                    if (fUseRecipients)
                        sMessage += string.Format("{0}{0}EmailEntryID: {7}{0}MAPIMail: \t\t\t{10}{0}AddressType: \t\t\t{11}{0}MAPIOriginalMail: \t\t{12}",
                            Environment.NewLine, lEmail, NameFull, sPidLidEmailEmailAddress, sEmailOriginalDisplayName, sEmailRecipientAddress, sPidLidEmailAddressType,
                            sEmailEntryID, sResultMessage, sGetWayMessage, sMAPIMail, sEmailAddressType, sMAPIOriginalMail, sdispidEmailOriginalEntryID, sFormatOfStringFields);

                    sMessage += string.Format("{0}{0}ResultMessage: {4}{0}{1}{0}GetWayMessage: {2}{0}Result RecipientAddress: {3}{0}",
                        Environment.NewLine, sResultMessage, sGetWayMessage, sEmailRecipientAddress, sLastAction);
                        
                    Exception ex = new SystemException(sMessage);
                    // When there was no entry ID, no type and no address of any kind, the case is
                    // marked as logged but no exception is recorded.
                    if (fEntryIDEMPY && string.IsNullOrEmpty(sEmailAddressType) && string.IsNullOrEmpty(sEmailRecipientAddress) && string.IsNullOrEmpty(sMAPIMail))
                    {
                        fObtaineLogged = true;
                        return;
                    }
                    ExceptionAgregator.AddException(new ExceptionAgregator.GeneralException(ex, 0));
                };

            // The Exchange lookup needs an EX-type address, an Outlook major version above 11, the
            // fUseRecipients flag and a real ContactItem, because it uses PropertyAccessor and the
            // session's GetRecipientFromID.
            if (fAddressTypeEXCHANGE && OutlookApplication.MajorVersion > 11 && fUseRecipients
                && contact != null && contact is ContactItem)
            {
                sResultMessage = "Try to get SMPT address for Exchange User by session Recipients table.";
                PropertyAccessor PropertyAccessor = null;
                Recipient Recipient = null;
                PropertyAccessor RecipientPropertyAccessor = null;
                ExchangeUser exchUser = null;
                try
                {
                    // With no entry ID, one is read from the contact's named binary property for
                    // the chosen slot and converted to a string for GetRecipientFromID.
                    if (fEntryIDEMPY)
                    {
                        sLastAction = "Try to get sEmailEntryID";
                        string sPropTagID = string.Empty;
                        if (lEmail == AddressType.Email1)
                            sPropTagID = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/80850102";
                        else if (lEmail == AddressType.Email2)
                            sPropTagID = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/80950102";
                        else if (lEmail == AddressType.Email3)
                            sPropTagID = "http://schemas.microsoft.com/mapi/id/{00062004-0000-0000-C000-000000000046}/80A50102";

                        PropertyAccessor = contact.PropertyAccessor;
                        if (PropertyAccessor != null && !string.IsNullOrEmpty(sPropTagID)) {
                            dynamic oEmailAddressType = PropertyAccessor.GetProperty(sPropTagID);
                            if (oEmailAddressType != null)
                                sEmailEntryID = PropertyAccessor.BinaryToString(oEmailAddressType);
                        }
                    }

                    // The entry ID is resolved to a Recipient. An unresolved recipient is resolved
                    // first, because AddressEntry and GetExchangeUser are only used after Resolved
                    // is true.
                    if (!string.IsNullOrEmpty(sEmailEntryID))
                    {
                        sLastAction = "Try to get GetRecipientFromID";
                        Recipient = OutlookApplication.Instance.CurrentSession.GetRecipientFromID(sEmailEntryID);
                        if (Recipient != null && !Recipient.Resolved)
                            Recipient.Resolve();
                        
                        if (Recipient != null && Recipient.Resolved && Recipient.AddressEntry != null) {
                            sLastAction = "Try to get GetExchangeUser";
                            // The Exchange user's PrimarySmtpAddress is returned directly and
                            // counted in ObtainedByRecipient.
                            exchUser = Recipient.AddressEntry.GetExchangeUser();
                            if (exchUser != null)
                            {
                                sLastAction = "Try to get PrimarySmtpAddress";
                                sEmailRecipientAddress = exchUser.PrimarySmtpAddress;
                                if (!string.IsNullOrEmpty(sEmailRecipientAddress))
                                {
                                    sResultMessage = string.Format("SmtpAddress is Found - {0}.", sEmailRecipientAddress);
                                    ObtainedByRecipient++;
                                    return sEmailRecipientAddress;
                                }
                                else
                                    sResultMessage = "PrimarySmtpAddress is Empty.";
                            }

                            // If the Exchange user gives no address, the recipient's MAPI
                            // properties are tried next.
                            sLastAction = "Try to get PropertyAccessor";
                            RecipientPropertyAccessor = Recipient.PropertyAccessor;
                            if (RecipientPropertyAccessor != null)
                            {
                                sLastAction = "Try to get PR_SMTP_ADDRESS";
                                // Each property read has its own try, so a missing tag only logs
                                // and the next tag is still tried. Every read that succeeds
                                // replaces the previous value.
                                try { sEmailRecipientAddress = RecipientPropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E").ToString(); } catch (Exception ex) { Shared.Core.ExceptionAgregator.AddLogEvent(string.Format("COMEXCEPTION: with PR_SMTP_ADDRESS-E - {0}", ex.Message), true); }
                                try { sEmailRecipientAddress = RecipientPropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001F").ToString(); } catch (Exception ex) { Shared.Core.ExceptionAgregator.AddLogEvent(string.Format("COMEXCEPTION: with PR_SMTP_ADDRESS-F - {0}", ex.Message), true); }
                                try { sEmailRecipientAddress = RecipientPropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x0C1F001E").ToString(); } catch (Exception ex) { Shared.Core.ExceptionAgregator.AddLogEvent(string.Format("COMEXCEPTION: with PR_SENDER_EMAIL_ADDRESS-E - {0}", ex.Message), true); }
                                try { sEmailRecipientAddress = RecipientPropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x0C1F001F").ToString(); } catch (Exception ex) { Shared.Core.ExceptionAgregator.AddLogEvent(string.Format("COMEXCEPTION: with PR_SENDER_EMAIL_ADDRESS-F - {0}", ex.Message), true); }
                                
                                // A non-empty result is returned and counted in
                                // ObtainedByRecipient, without any format check.
                                if (!string.IsNullOrEmpty(sEmailRecipientAddress))
                                {
                                    sResultMessage = string.Format("SmtpAddress is Found - {0}.", sEmailRecipientAddress);
                                    ObtainedByRecipient++;
                                    return sEmailRecipientAddress;
                                }
                                else
                                    sResultMessage = "SmtpAddress is Empty.";
                            }
                        }
                    }
                }
                catch (COMException ex)
                {
                    sResultMessage = ex.Message;
                    fException = true;
                    Shared.Core.ExceptionAgregator.AddLogEvent(string.Format("COMEXCEPTION: with NameSpace.GetRecipientFromID - {0}", sResultMessage), true);
                }
                catch (Exception ex)
                {
                    sResultMessage = ex.Message;
                    fException = true;
                    Shared.Core.ExceptionAgregator.AddLogEvent(string.Format("EXCEPTION: with NameSpace.GetRecipientFromID - {0}", sResultMessage), true);
                }
                finally
                {
                    // The log action runs before the COM objects are released, on every exit from
                    // the Exchange block, including the early returns.
                    SetFinalLog();

                    InteropMarshal.ReleaseComObject<ExchangeUser>(ref exchUser, true, true);
                    InteropMarshal.ReleaseComObject<PropertyAccessor>(ref RecipientPropertyAccessor, true, true);
                    InteropMarshal.ReleaseComObject<Recipient>(ref Recipient, true, true);
                    InteropMarshal.ReleaseComObject<PropertyAccessor>(ref PropertyAccessor, true, true);
                }
            }

            // The COM property fallback needs a known address type; otherwise the trimmed original
            // address is used instead.
            if (!fAddressTypeEMPTY && contact != null)
            {
                sGetWayMessage = "Using default COM EmailAddress property";
                // The exception flag is cleared so that SetFinalLog can still write when this
                // fallback runs after a failed Exchange attempt.
                fException = false;
                try {
                    // The counter is incremented before the property read, so it also counts
                    // attempts that throw or return an empty value.
                    ObtainedByCOM++;
                    if (!fAddressTypeEMPTY && lEmail == AddressType.Email1)
                        return sEmailRecipientAddress = contact.Email1Address;
                    else if (!fAddressTypeEMPTY && lEmail == AddressType.Email2)
                        return sEmailRecipientAddress = contact.Email2Address;
                    else if (!fAddressTypeEMPTY && lEmail == AddressType.Email3)
                        return sEmailRecipientAddress = contact.Email3Address;
                } finally {
                    SetFinalLog();
                }
            }
            else
            {
                // This branch returns the original address as given, even though it failed the
                // format check. It is logged as corrupted when it is not empty.
                sEmailRecipientAddress = sMAPIOriginalMail;
                if (!string.IsNullOrEmpty(sEmailRecipientAddress))
                    ExceptionAgregator.AddLogEvent(string.Format("INFO OUTLOOK E_MAIL: address is corrupted: - \"{0}\", \"{1}\", \"{2}\", \"{3}\"",
                        sPidLidEmailEmailAddress, sPidLidEmailAddressType, sEmailOriginalDisplayName, sdispidEmailOriginalEntryID), true);
            }

            // This return is reached when no earlier branch returned. It holds the
            // original-address fallback, or the empty value or failed Exchange result when the COM
            // slot was not matched.
            return sEmailRecipientAddress;
        }
    }
}
