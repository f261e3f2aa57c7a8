/*
 * Holds contact-sync data: typed email, IM and web entries, a name and group-id pair, and a postal
 * address that converts to and from Google's StructuredPostalAddress. Two comparers match
 * GeneralContact objects through IsTheSameContact. The second also requires the contacts to differ
 * by Equals, which picks out changed contacts. A relation groups contacts with a score that can be
 * averaged over the number of compared properties.
 */
using Google.GData.Contacts;
using Google.GData.Extensions;
using Microsoft.Office.Interop.Outlook;
using Shared.Common;
using Shared.Core;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Tray.Message;
using OutlookGmailSync.Managers;

namespace OutlookGmailSync.Core
{
    public class EmailItem
    {
        public string Address { get; set; }
        public string Type { get; set; }
    }

    public class IMItem
    {
        public string Address { get; set; }
        public string Type { get; set; }
    }

    public class WebItem
    {
        public string Address { get; set; }
        public string Type { get; set; }
    }

    public class CategoriesnGroups
    {
        public string Name { get; set; }
        public string GroupID { get; set; }
    }

    /// <summary>
    /// GetHashCode hashes the comparer itself, not obj, so every contact gets the same hash.
    /// Hash-based LINQ operations then decide purely through IsTheSameContact.
    /// </summary>
    public class IsTheSameContactComparer : IEqualityComparer<GeneralContact>
    {
        public bool Equals(GeneralContact x, GeneralContact y)
        {
            return x.IsTheSameContact(y);
        }
        public int GetHashCode(GeneralContact obj)
        {
            return GetHashCode();
        }
    }

    /// <summary>
    /// Matches only pairs that are the same contact but no longer equal, so set operations with it
    /// yield the changed contacts.
    /// </summary>
    public class GetChangedContacts : IEqualityComparer<GeneralContact>
    {
        public bool Equals(GeneralContact x, GeneralContact y)
        {
            return x.IsTheSameContact(y) && !x.Equals(y);
        }
        public int GetHashCode(GeneralContact obj)
        {
            return GetHashCode();
        }
    }

    public class GeneralContactRelationInfo
    {
        public int PropertiesNumber { get; set; }
        public int Score { get; set; }
        /// <summary>
        /// Averages the score over the compared properties; for example, Score 7 over 10 properties
        /// gives 0.7. With zero properties it returns 0.0 instead of dividing.
        /// </summary>
        public double ScoreByProperty
        {
            get
            {
                if (PropertiesNumber != 0)
                {
                    return 1.0 * Score / PropertiesNumber;
                }
                else
                {
                    return 0.0;
                }
            }
        }

        public GeneralContactRelationInfo()
        {
            Score = 0;
            PropertiesNumber = 0;
        }
    }

    public class GeneralContactRelation
    {
        public GeneralContactRelationInfo CompareInfo { get; set; }
        public List<GeneralContact> Contacts { get; set; }

        public GeneralContactRelation()
        {
            CompareInfo = new GeneralContactRelationInfo();
            Contacts = new List<GeneralContact>();
        }
    }

    public class GeneralAddress
    {
        public string Street { get; set; }
        public string POBox { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZIP { get; set; }
        public string Country { get; set; }

        public GeneralAddress()
        {
            Street = string.Empty;
            POBox = string.Empty;
            City = string.Empty;
            State = string.Empty;
            ZIP = string.Empty;
            Country = string.Empty;
        }

        /// <summary>
        /// Null parts become empty strings, keeping fields non-null for Equals and IsEmpty.
        /// Google's Region maps to State and Postcode to ZIP.
        /// </summary>
        public void Reflect(StructuredPostalAddress address)
        {
            Street = address.Street ?? string.Empty;
            POBox = address.Pobox ?? string.Empty;
            City = address.City ?? string.Empty;
            State = address.Region ?? string.Empty;
            ZIP = address.Postcode ?? string.Empty;
            Country = address.Country ?? string.Empty;
        }

        /// <summary>
        /// A part that is only whitespace counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(Street)
                && string.IsNullOrWhiteSpace(POBox)
                && string.IsNullOrWhiteSpace(City)
                && string.IsNullOrWhiteSpace(State)
                && string.IsNullOrWhiteSpace(ZIP)
                && string.IsNullOrWhiteSpace(Country);
        }
        public StructuredPostalAddress ToStructuredPostalAddress()
        {
            return new StructuredPostalAddress()
            {
                Street = this.Street,
                Pobox = this.POBox,
                City = this.City,
                Region = this.State,
                Postcode = this.ZIP,
                Country = this.Country
            };
        }

        public override bool Equals(object obj)
        {
            GeneralAddress compareAddress = obj as GeneralAddress;
            if (compareAddress == null)
            {
                return false;
            }
            // Comparison is exact and case-sensitive, so an empty string and null are different
            // values.
            if (Street != compareAddress.Street
                || POBox != compareAddress.POBox
                || City != compareAddress.City
                || State != compareAddress.State
                || ZIP != compareAddress.ZIP
                || Country != compareAddress.Country)
            {
                return false;
            }
            return true;
        }
    }

    
}
