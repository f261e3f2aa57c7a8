/*
 * Maps each home, business and other address row of OutlookWrapper.ContactRow to a delegate that
 * reads the matching property from a late-bound Outlook contact. The switch only picks the
 * property; the COM value is read each time the delegate is invoked, so it reflects the contact's
 * state at that moment. Any row outside these eighteen address cases is logged through
 * ExceptionAgregator and then thrown as an exception.
 */
using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;
using OutlookGmailSync.Interfaces;
using OutlookGmailSync.Wrappers;
using Shared.Core;
using Shared.Enums;
using System;
using Net=System.Net;
using System.Dynamic;

namespace OutlookGmailSync.Core
{
    public partial class GeneralContact : SyncObject, IGeneralItem
    {
        /// <summary>
        /// Every lambda captures olContact, so the contact must stay usable until the returned
        /// delegate is last called; because it is dynamic, property names bind only at invocation,
        /// and a missing member fails then rather than here.
        /// </summary>
        private Func<string> GetCOMPropertyFunc(OutlookWrapper.ContactRow indxProperty, dynamic olContact)
        {
            switch (indxProperty)
            {
                // The dynamic result is converted to string when the delegate runs; for example, a
                // HomeAddressCity row yields a delegate that returns the contact's current home
                // city.
                case OutlookWrapper.ContactRow.HomeAddressStreet          : return () => olContact.HomeAddressStreet;
                case OutlookWrapper.ContactRow.HomeAddressPostOfficeBox   : return () => olContact.HomeAddressPostOfficeBox;
                case OutlookWrapper.ContactRow.HomeAddressCity            : return () => olContact.HomeAddressCity;
                case OutlookWrapper.ContactRow.HomeAddressState           : return () => olContact.HomeAddressState;
                case OutlookWrapper.ContactRow.HomeAddressPostalCode      : return () => olContact.HomeAddressPostalCode;
                case OutlookWrapper.ContactRow.HomeAddressCountry         : return () => olContact.HomeAddressCountry;
                case OutlookWrapper.ContactRow.BusinessAddressStreet      : return () => olContact.BusinessAddressStreet;
                case OutlookWrapper.ContactRow.BusinessAddressPostOfficeBox : return () => olContact.BusinessAddressPostOfficeBox;
                case OutlookWrapper.ContactRow.BusinessAddressCity        : return () => olContact.BusinessAddressCity;
                case OutlookWrapper.ContactRow.BusinessAddressState       : return () => olContact.BusinessAddressState;
                case OutlookWrapper.ContactRow.BusinessAddressPostalCode  : return () => olContact.BusinessAddressPostalCode;
                case OutlookWrapper.ContactRow.BusinessAddressCountry     : return () => olContact.BusinessAddressCountry;
                case OutlookWrapper.ContactRow.OtherAddressStreet         : return () => olContact.OtherAddressStreet;
                case OutlookWrapper.ContactRow.OtherAddressPostOfficeBox  : return () => olContact.OtherAddressPostOfficeBox;
                case OutlookWrapper.ContactRow.OtherAddressCity           : return () => olContact.OtherAddressCity;
                case OutlookWrapper.ContactRow.OtherAddressState          : return () => olContact.OtherAddressState;
                case OutlookWrapper.ContactRow.OtherAddressPostalCode     : return () => olContact.OtherAddressPostalCode;
                case OutlookWrapper.ContactRow.OtherAddressCountry        : return () => olContact.OtherAddressCountry;
                // Logging before throwing leaves a record of the unmapped row even if the caller
                // catches the exception.
                default:
                    ExceptionAgregator.AddLogEvent("!CRITICAL ERROR: GetOutlookPropertyString - GetCOMProperty function is NULL!", false);
                    throw new Exception("!CRITICAL ERROR: GetOutlookPropertyString - GetCOMProperty function is NULL!");
            }
        }
    }
}
