/*
 * A postal address in six string parts that converts to and from the Google Data
 * StructuredPostalAddress, mapping State to Region and ZIP to Postcode. The constructor and
 * Reflect replace null parts with empty strings, so an address read from Google compares equal to
 * a fresh one when both lack the same parts.
 */
using Google.GData.Extensions;

namespace OutlookGmailSync.Core
{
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
        /// Overwrites all six parts, so a part missing in the source becomes empty and does not
        /// keep its old value.
        /// </summary>
        public void Reflect(StructuredPostalAddress address)
        {
            Street = address.Street ?? string.Empty;
            POBox = address.Pobox ?? string.Empty;
            City = address.City ?? string.Empty;
            State = address.Region ?? string.Empty;
            ZIP = address.Postcode?? string.Empty;
            Country = address.Country ?? string.Empty;
        }

        /// <summary>
        /// Whitespace-only parts count as empty here, but Equals compares them exactly, so an
        /// address can be empty and still differ from a new one.
        /// </summary>
        public bool IsEmpty()
        {
            return (string.IsNullOrWhiteSpace(Street) && 
                string.IsNullOrWhiteSpace(POBox) &&
                string.IsNullOrWhiteSpace(City) &&
                string.IsNullOrWhiteSpace(State) &&
                string.IsNullOrWhiteSpace(ZIP) &&
                string.IsNullOrWhiteSpace(Country));
        }

        public StructuredPostalAddress ToStructuredPostalAddress()
        {
            return new StructuredPostalAddress()
            {
                Street = Street,
                Pobox = POBox,
                City = City,
                Region = State,
                Postcode = ZIP,
                Country = Country
            };
        }

        /// <summary>
        /// Compares all six parts with string equality, which is ordinal and case-sensitive.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as GeneralAddress;
            if (other == null) return false;
            if (this.Street != other.Street || this.POBox != other.POBox 
                || this.City != other.City || this.State != other.State 
                || this.ZIP != other.ZIP|| this.Country != other.Country)
            {
                return false;
            }
            return true;
        }
    }
}
