/*
 * Checks an assembly's Authenticode certificate against strings that
 * Licensing.DecrypAESFIPSCompliant returns. On success it reports a label made of the matching
 * issuer entry and the year the certificate became valid. Veryfy walks a semicolon-separated
 * component list and requires every certificate it reads to equal the first one. It then requires
 * the serial number to appear in a second decoded string and the issuer to contain one entry of a
 * third. Every failure returns string.Empty with the reason in sError, and IsDefaultFeeKey is a
 * separate substring test against another decoded string.
 */
using Shared.Core;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace Rampart
{
	internal class CertAuthenticode
	{
		/// <summary>
		/// Veryfy Assemblys CertAuthenticode signature for CompanyName and CompanyComponents
		/// </summary>
		public static string Veryfy(Assembly lassembly, out string sError)
		{
			// sError keeps this text on success, and each failure path overwrites it and returns
			// string.Empty, so callers should judge success by the return value.
			sError = "Successfully";
			X509Certificate Cert = null;

			string sCompanyComponents = Licensing.DecrypAESFIPSCompliant("03Qihkr7s9rYZtIGlKQsGEE4+sF7ivfMBTFtVO4fLChbmubyTTDXgd/gat8krihfVg6rcvzz2k4YsCkdaSXlWBnx5SvDTaYG0ZgGWtXRSxWNLaVdKmAczQujN0M36r1cjOF5wjVrk/xBtjbJyBtbw8dB2otcEMUmNiIMNZw6MKMmmCa4+4zWiEfQtzDQLr0CMrgU4xUnJLvRuhfwK7n82mR5DKwVgXz3sblpceKuWa6g55bcHZmqKgGAFRWGsVF2KTtxMIHcbstMRyTxRorqvjyL68sCL1uuQcmIk1GUk1OVkGQlRL3InvferqRCkM1ffRM3Syq+eiv7ICbchsFwRR39RH9MAG23NMvxH+cCtLLpwlSQZrfLaHiPu6PQ5heH4RguNtSDymP5PGT+k3Lwyg==", Licensing.GglGroundString());
			string AbsoluteDLLLoc = Path.GetDirectoryName(lassembly.Location); // Assembly Current Absolute Path
			// Each entry is one pass: the first certificate read becomes the reference and later
			// ones must compare equal, so a single mismatch ends the check.
			foreach (var sComponent in sCompanyComponents.Split(';').ToList())
			{
				string FullDLLPath = Path.Combine(AbsoluteDLLLoc, sComponent);
				X509Certificate X509 = null;
				try
				{
					// Any exception here, such as for a file that carries no signature, becomes a
					// message naming the component, with trailing CR/LF trimmed from the text.
					X509 = X509Certificate.CreateFromSignedFile(lassembly.Location);
				}
				catch (Exception e)
				{
					sError = string.Format("Component {0} error: {1}", sComponent, e.Message.Trim('\r', '\n'));
					return string.Empty;
				}

				if (X509 == null)
				{
					sError = string.Format("Component {0} error: {1}", sComponent, "Not signed (NULL).");
					return string.Empty;
				}

				if (Cert == null)
				{
					Cert = X509;
				}
				else
				{
					// X509Certificate.Equals compares issuer and serial number, which is why the
					// message shows both issuers.
					if (Cert.Equals(X509) == false)
					{
						sError = string.Format("Component {0} error: {1} {2} - {3}.", sComponent, "Have different Serial Number.", Cert.Issuer, X509.Issuer);
						return string.Empty;
					}
				}
			}
			// The serial number is upper-cased before the case-sensitive Contains test below.
			string sSerialNumber = Cert?.GetSerialNumberString().ToUpper() ?? string.Empty;
			string sIssuer = Cert?.Issuer ?? string.Empty;

			// The empty-serial check is needed because Contains("") is true for any string, so an
			// empty serial would otherwise pass.
			if (Licensing.DecrypAESFIPSCompliant("VGwDbKvBIUwPQI/Bojy5WI+c9/35XjyxuhtcFvWH/22Z7+SeHHPI5ncJtICEd2Yb2h2ppn5ZL3A+NgGyyps9HrMgIEH+Q3Wlm4a4t5hqeVwqbSwRlJX6dw5sETaizuc2ykveKnCTPF2N58LMoOZr1TbtAIiec7J/Rl/tWRvg5ySrrL38O57e6ESXoYmmhjFdpzbXxOcQpX0r+Ayd1ri5+Wa7tdSlcr6BuY/70He/EFXvI6R0JM4jhRiCalOZT467oAXQvIhhilTC1ItW7XGv+fu7gbFbUS0RYtUT5OID48dWusKNhyUxHTpOgzdKrbFw", Licensing.GglGroundString()).Contains(sSerialNumber) == false || string.IsNullOrEmpty(sSerialNumber))
			{
				sError = string.Format("Unknown Serial Number: {0}, {1}", sSerialNumber, sIssuer);
				return string.Empty;
			}

			var CompanySubjectSN = Licensing.DecrypAESFIPSCompliant("S5G9L6WJ7dFHHq4lxoCbCEAOOK0vIYWeVyjS1ag9++0BzjIdsGs298IqvQkjrcewRsLt+0hB5I+RKFPzMirWVu9fsR9XXdLX6CKuT8Ftujg=", Licensing.GglGroundString()).Split(';').ToList();
			foreach (var sCompany in CompanySubjectSN)
			{
				// The first entry found inside the issuer text wins; for example, an entry "Foo"
				// with issuer "CN=Foo Signing" and a certificate valid from 2021 returns "Foo
				// 2021".
				if (sIssuer.Contains(sCompany)) // Have short Company Name
				{
					// GetEffectiveDateString gives a local-time date string; if DateTime.TryParse
					// cannot read it under the current culture, the raw string replaces the year.
					string sValidFrom = Cert.GetEffectiveDateString();
					if (DateTime.TryParse(sValidFrom, out DateTime dtValidFrom))
					{
						int iValidFrom = dtValidFrom.Year;
						return $"{sCompany} {iValidFrom}";
					}

					return $"{sCompany} {sValidFrom ?? "null"}";
				}
			}

			// Reached only when no entry of the decoded list occurs in the issuer.
			sError = string.Format("Unknown Issuer: {0}, {1}", sSerialNumber, sIssuer);
			return string.Empty;
		}

		/// <summary>
		/// A key matches if it occurs anywhere in the decoded string, so part of a listed key also
		/// matches.
		/// </summary>
		public static bool IsDefaultFeeKey(string sKey)
		{
			return Licensing.DecrypAESFIPSCompliant("7AfzEXC6zp7TUCXZO0yCzsm5nLw52d+IkkW+4E3NBHh/6oy18pmj9aQoksQgj0pvLJeiryijXu6S0RkGM7M9ymUSRimomIJ4OMguR0F/q2CSeE6vu8BCkobA9RjLUKrf2IV7MeUhqtRwFHP7GW+D8XJc7/m3XkxkCox5GLA1kWRrp7lCitVxuPla/va+6+o7XzlUHlGdoOaPYXEwL8kpdAXj+SM92IsryejN08Ca5bneakgJitQjBUS77TJhZqazgqvtQNGU5o3bK3Z+TW5E3X7CHhTOY+EQiWQd1cu51WZO9ZJjCqb9QRaoaYQF8fJ2", Licensing.GglGroundString()).Contains(sKey);
		}
	}
}
