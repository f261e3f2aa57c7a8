/*
 * Checks the Authenticode signature of an assembly and reports who issued its certificate, for use
 * by the licensing code. Veryfy decrypts a component list. For each entry it reads the assembly's
 * signing certificate and requires every read to equal the first one. It then looks up the serial
 * number in one decrypted text and the issuer in another. Every failure returns an empty string
 * and puts the reason in sError, so callers treat an empty result as unverified. IsDefaultFeeKey
 * is a separate lookup of a key in a third decrypted text.
 */
using System.Reflection;
using System;
using System.Linq;

namespace Rampart
{
   internal class CertAuthenticode
   {
       /// <summary>
       /// On success returns the matched issuer entry, a space, then the year of the certificate's
       /// effective date, and sError keeps its initial text. On any failure returns an empty
       /// string, and sError names the failing component or the unknown serial number or issuer.
       /// </summary>
       public static string Veryfy(Assembly lassembly, out string sError)
       {
           sError = "Successfully";
           System.Security.Cryptography.X509Certificates.X509Certificate mainCert = null;

           // The decrypted text is split on ';'; one unreadable signature or one certificate that
           // differs from the first ends the whole check at once.
           foreach (string component in Shared.Core.Licensing.DecrypAESFIPSCompliant("03Qihkr7s9rYZtIGlKQsGEE4+sF7ivfMBTFtVO4fLChbmubyTTDXgd/gat8krihfVg6rcvzz2k4YsCkdaSXlWBnx5SvDTaYG0ZgGWtXRSxWNLaVdKmAczQujN0M36r1cjOF5wjVrk/xBtjbJyBtbw8dB2otcEMUmNiIMNZw6MKMmmCa4+4zWiEfQtzDQLr0CMrgU4xUnJLvRuhfwK7n82mR5DKwVgXz3sblpceKuWa6g55bcHZmqKgGAFRWGsVF2KTtxMIHcbstMRyTxRorqvjyL68sCL1uuQcmIk1GUk1OVkGQlRL3InvferqRCkM1ffRM3Syq+eiv7ICbchsFwRR39RH9MAG23NMvxH+cCtLLpwlSQZrfLaHiPu6PQ5heH4RguNtSDymP5PGT+k3Lwyg==", Shared.Core.Licensing.GglGroundString()).Split(';').ToList())
           {
               string path = System.IO.Path.GetDirectoryName(lassembly.Location);
               string fileName = System.IO.Path.Combine(path, component);

               System.Security.Cryptography.X509Certificates.X509Certificate cert = null;

               try
               {
                   // CreateFromSignedFile throws when the file has no readable Authenticode
                   // signature; the catch turns that into an empty result with the component named
                   // in sError.
                   cert = System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile(lassembly.Location);
               }
               catch (Exception ex)
               {
                   sError = string.Format("Component {0} error: {1}", component, ex.Message.Trim('\r', '\n'));
                   return string.Empty;
               }

               if (cert == null)
               {
                   sError = string.Format("Component {0} error: {1}", component, "Not signed (NULL).");
                   return string.Empty;
               }

               // The first certificate read becomes the reference that every later one must equal.
               if (mainCert == null)
               {
                   mainCert = cert;
               }
               else
               {
                   if (!mainCert.Equals(cert))
                   {
                       sError = string.Format("Component {0} error: {1} {2} - {3}.", component, "Have different Serial Number.", mainCert.Issuer, cert.Issuer);
                       return string.Empty;
                   }
               }
           }
           string issuer = null;
           // The serial number is upper-cased hex. With no certificate read, as with an empty
           // component list, both serial and issuer end up empty, and an empty serial is rejected
           // just below.
           string serialNumber = (mainCert != null) ? mainCert.GetSerialNumberString().ToUpper() : null ?? string.Empty;
           issuer = (mainCert == null) ? string.Empty : mainCert.Issuer ?? string.Empty;

           const string snFile = @"VGwDbKvBIUwPQI/Bojy5WI+c9/35XjyxuhtcFvWH/22Z7+SeHHPI5ncJtICEd2Yb2h2ppn5ZL3A+NgGyyps9HrMgIEH+Q3Wlm4a4t5hqeVwqbSwRlJX6dw5sETaizuc2ykveKnCTPF2N58LMoOZr1TbtAIiec7J/Rl/tWRvg5ySrrL38O57e6ESXoYmmhjFdpzbXxOcQpX0r+Ayd1ri5+Wa7tdSlcr6BuY/70He/EFXvI6R0JM4jhRiCalOZT467oAXQvIhhilTC1ItW7XGv+fu7gbFbUS0RYtUT5OID48dWusKNhyUxHTpOgzdKrbFw";

           // Membership is a substring test on the whole decrypted text, not an exact match
           // against a parsed list.
           if (!Shared.Core.Licensing.DecrypAESFIPSCompliant(snFile, Shared.Core.Licensing.GglGroundString()).Contains(serialNumber) || String.IsNullOrEmpty(serialNumber))
           {
               sError = string.Format("Unknown Serial Number: {0}, {1}", serialNumber, issuer);
               return string.Empty;
           }

           const string iFile = @"S5G9L6WJ7dFHHq4lxoCbCEAOOK0vIYWeVyjS1ag9++0BzjIdsGs298IqvQkjrcewRsLt+0hB5I+RKFPzMirWVu9fsR9XXdLX6CKuT8Ftujg=";
           // The first entry contained in the certificate's issuer wins, so the order of entries
           // decides which name is reported.
           foreach (string item in Shared.Core.Licensing.DecrypAESFIPSCompliant(iFile, Shared.Core.Licensing.GglGroundString()).Split(';').ToList())
           {
               if (issuer.Contains(item))
               {
                   string sStartDate = mainCert.GetEffectiveDateString();
                   DateTime dtDate;
                   // If the effective date text will not parse, the raw text (or "null") follows
                   // the entry instead of a year.
                   if (DateTime.TryParse(sStartDate, out dtDate))
                   {
					   int issueDateYear = dtDate.Year;
                       return string.Format("{0} {1}", item, issueDateYear); ;
                   }
                   else
                   {
                       if (sStartDate == null)
                           return string.Format("{0} {1}", item, "null");
                       else
                           return string.Format("{0} {1}", item, sStartDate);
                   }
               }
           } 

           // Reached only when no issuer entry matched; the message gives the serial number first,
           // then the issuer.
           sError = string.Format("Unknown Issuer: {0}, {1}", serialNumber, issuer);
           return string.Empty;
       }

       /// <summary>
       /// Returns true when sKey occurs anywhere in the decrypted text; as a substring test, a key
       /// that is part of a longer stored key also matches.
       /// </summary>
       public static bool IsDefaultFeeKey(string sKey)
       {
           const string sgKey = @"7AfzEXC6zp7TUCXZO0yCzsm5nLw52d+IkkW+4E3NBHh/6oy18pmj9aQoksQgj0pvLJeiryijXu6S0RkGM7M9ymUSRimomIJ4OMguR0F/q2CSeE6vu8BCkobA9RjLUKrf2IV7MeUhqtRwFHP7GW+D8XJc7/m3XkxkCox5GLA1kWRrp7lCitVxuPla/va+6+o7XzlUHlGdoOaPYXEwL8kpdAXj+SM92IsryejN08Ca5bneakgJitQjBUS77TJhZqazgqvtQNGU5o3bK3Z+TW5E3X7CHhTOY+EQiWQd1cu51WZO9ZJjCqb9QRaoaYQF8fJ2";
           return Shared.Core.Licensing.DecrypAESFIPSCompliant(sgKey, Shared.Core.Licensing.GglGroundString()).Contains(sKey);
       }
   } 
}
