/*
 * Declares a private three-value email address kind inside the partial contact class, and an
 * attribute that carries one string naming a property.
 */
using Google.GData.Contacts;
using Google.GData.Extensions;
using OutlookGmailSync.App;
using OutlookGmailSync.Wrappers;
using Google.Apis.PeopleService.v1.Data;
using System;
using Newtonsoft.Json;
using Outlook = Microsoft.Office.Interop.Outlook;
using Interfaces = OutlookGmailSync.Interfaces;

namespace OutlookGmailSync.Core
{
    public partial class GeneralContact : SyncObject, Interfaces.IGeneralItem
    {
        private enum AddressType
        {
            Email1,
            Email2,
            Email3
        }
    }

    public class OutlookProperty : Attribute
    {
        public OutlookProperty(string property)
        {
            Property = property;
        }

        /// <summary>
        /// As a public writable field, it can also be set as a named argument where the attribute
        /// is applied.
        /// </summary>
        public string Property;
    }
}
