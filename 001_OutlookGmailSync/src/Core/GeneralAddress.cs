/*
 * Holds one postal address in a form shared by both Google contact APIs. Reflect copies fields in
 * from either the GData structured address or the People API address, mapping Region to State and
 * the postal code to ZIP. ToStructuredPostalAddress copies them back out for the GData side.
 * Equals compares the six address fields through Compare.CompareItems, so Relation never affects
 * equality.
 */
namespace OutlookGmailSync.Core
{
	using GoogleX = Google.GData.Extensions;
	using Shared.Core;
	using GoogleX2 = Google.Apis.PeopleService.v1.Data;

	public class GeneralAddress
	{
		public string Street { get; set; }
		public string POBox { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public string ZIP { get; set; }
		public string Country { get; set; }
		public string Relation { get; set; }

		/// <summary>
		/// Every address field starts empty rather than null, so TrimAll can call Replace on each
		/// without a check. Only Relation gets a non-empty default.
		/// </summary>
		public GeneralAddress()
		{
			Street = string.Empty;
			POBox = string.Empty;
			City = string.Empty;
			State = string.Empty;
			ZIP = string.Empty;
			Country = string.Empty;
			Relation = "http://schemas.google.com/g/2005#other";
		}

		/// <summary>
		/// Null source fields become empty strings, and Relation is left unchanged.
		/// </summary>
		public void Reflect(GoogleX.StructuredPostalAddress address)
		{
			Street = address.Street ?? string.Empty;
			POBox = address.Pobox ?? string.Empty;
			City = address.City ?? string.Empty;
			State = address.Region ?? string.Empty;
			ZIP = address.Postcode ?? string.Empty;
			Country = address.Country ?? string.Empty;
		}
		public void Reflect(GoogleX2.Address address)
		{
			Street = address.StreetAddress ?? string.Empty;
			POBox = address.PoBox ?? string.Empty;
			City = address.City ?? string.Empty;
			State = address.Region ?? string.Empty;
			ZIP = address.PostalCode ?? string.Empty;
			Country = address.Country ?? string.Empty;
		}

		/// <summary>
		/// True when all six address fields are null, empty or whitespace, for example an address
		/// with only Relation set.
		/// </summary>
		public bool IsEmpty()
		{
			return string.IsNullOrWhiteSpace(Street) && string.IsNullOrWhiteSpace(POBox) && string.IsNullOrWhiteSpace(City) && string.IsNullOrWhiteSpace(State) && string.IsNullOrWhiteSpace(ZIP) && string.IsNullOrWhiteSpace(Country);
		}

		/// <summary>
		/// Removes every occurrence of the character held in UnitSep from the six address fields.
		/// Each field must be non-null or Replace throws.
		/// </summary>
		public void TrimAll()
		{
			string UnitSep = '\u0003'.ToString();
			Street = Street.Replace(UnitSep, "");
			POBox = POBox.Replace(UnitSep, "");
			City = City.Replace(UnitSep, "");
			State = State.Replace(UnitSep, "");
			ZIP = ZIP.Replace(UnitSep, "");
			Country = Country.Replace(UnitSep, "");
		}

		public GoogleX.StructuredPostalAddress ToStructuredPostalAddress()
		{
			return new GoogleX.StructuredPostalAddress()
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
			GeneralAddress GeneralAddressB = obj as GeneralAddress;
			if (GeneralAddressB == null)
				return false;
			return Compare.CompareItems(this.Street, GeneralAddressB.Street, false, false, true)
					&& Compare.CompareItems(this.POBox, GeneralAddressB.POBox, false, false, true)
					&& Compare.CompareItems(this.City, GeneralAddressB.City, false, false, true)
					&& Compare.CompareItems(this.State, GeneralAddressB.State, false, false, true)
					&& Compare.CompareItems(this.ZIP, GeneralAddressB.ZIP, false, false, true)
					&& Compare.CompareItems(this.Country, GeneralAddressB.Country, false, false, true);
		}
	}
}
