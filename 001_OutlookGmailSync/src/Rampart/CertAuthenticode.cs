/*
 * Checks the Authenticode signatures of a set of component files next to a given assembly, and
 * returns a short label built from the signer when all checks pass. Veryfy decrypts a
 * semicolon-separated list of files and requires every file to be signed by the same certificate.
 * It then checks that certificate's serial number and issuer against decrypted allow-lists. On any
 * failure it returns an empty string and puts the reason in sError. IsDefaultFeeKey tests a key
 * against another decrypted string.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Shared.Core;

namespace Rampart
{
    internal class CertAuthenticode
    {
        /// <summary>
        /// Every failure path returns an empty string, so sError keeps "Successfully" only when a
        /// non-empty label comes back.
        /// </summary>
        public static string Veryfy(Assembly lassembly, out string sError)
        {
            sError = "Successfully";
            X509Certificate dllCert = null;

            string sResult = Licensing.DecrypAESFIPSCompliant("03Qihkr7s9rYZtIGlKQsGEE4+sF7ivfMBTFtVO4fLChbmubyTTDXgd/gat8krihfVg6rcvzz2k4YsCkdaSXlWBnx5SvDTaYG0ZgGWtXRSxWNLaVdKmAczQujN0M36r1cjOF5wjVrk/xBtjbJyBtbw8dB2otcEMUmNiIMNZw6MKMmmCa4+4zWiEfQtzDQLr0CMrgU4xUnJLvRuhfwK7n82mR5DKwVgXz3sblpceKuWa6g55bcHZmqKgGAFRWGsVF2KTtxMIHcbstMRyTxRorqvjyL68sCL1uuQcmIk1GUk1OVkGQlRL3InvferqRCkM1ffRM3Syq+eiv7ICbchsFwRR39RH9MAG23NMvxH+cCtLLpwlSQZrfLaHiPu6PQ5heH4RguNtSDymP5PGT+k3Lwyg==", Licensing.GglGroundString());
            var sCurrentDirectory = System.IO.Path.GetDirectoryName(lassembly.Location);

            var arrResData = sResult.Split(';').ToList();
            String comp;
            // Each entry is resolved against the assembly's own folder, and the first component
            // that fails ends the whole check at once.
            foreach (var item in arrResData)
            {
                comp = System.IO.Path.Combine(sCurrentDirectory, item);
                X509Certificate dllCertLocal = null;
                try
                {
                    // CreateFromSignedFile throws for files it cannot read or that carry no
                    // signature; the exception message, with its trailing line breaks trimmed,
                    // becomes the error text.
                    dllCertLocal = X509Certificate.CreateFromSignedFile(comp);
                }
                catch (Exception ex)
                {
                    sError = $"Component {item} error: {ex.Message.Trim('\r', '\n')}";
                    return String.Empty;
                }

                if (dllCertLocal == null)
                {
                    sError = $"Component {item} error: {@"Not signed (NULL)."}";
                    return String.Empty;
                }

                // The first component's certificate becomes the reference, and every later one
                // must match it; X509Certificate.Equals compares issuer and serial number.
                if (dllCert == null)
                {
                    dllCert = dllCertLocal;
                }
                else
                {
                    if (!dllCert.Equals(dllCertLocal))
                    {
                        sError = $@"Component {item} error: {@"Have different Serial Number."} {dllCert.Issuer} - {dllCertLocal.Issuer}.";
                        return String.Empty;
                    }
                }
            }

            // The serial is upper-cased before the lookup; an empty serial is rejected as unknown.
            var theActualCertificateSerialNumber = dllCert?.GetSerialNumberString().ToUpper() ?? String.Empty;
            var theActualIssuer = dllCert?.Issuer ?? String.Empty;
            var validSerialNumbers = Licensing.DecrypAESFIPSCompliant(@"VGwDbKvBIUwPQI/Bojy5WI+c9/35XjyxuhtcFvWH/22Z7+SeHHPI5ncJtICEd2Yb2h2ppn5ZL3A+NgGyyps9HrMgIEH+Q3Wlm4a4t5hqeVwqbSwRlJX6dw5sETaizuc2ykveKnCTPF2N58LMoOZr1TbtAIiec7J/Rl/tWRvg5ySrrL38O57e6ESXoYmmhjFdpzbXxOcQpX0r+Ayd1ri5+Wa7tdSlcr6BuY/70He/EFXvI6R0JM4jhRiCalOZT467oAXQvIhhilTC1ItW7XGv+fu7gbFbUS0RYtUT5OID48dWusKNhyUxHTpOgzdKrbFw", Licensing.GglGroundString());
            // The allow-list is a single decrypted string tested with Contains, so the serial only
            // has to appear somewhere inside it.
            if (!validSerialNumbers.Contains(theActualCertificateSerialNumber) || string.IsNullOrEmpty(theActualCertificateSerialNumber))
            {
                sError = $@"Unknown Serial Number: {theActualCertificateSerialNumber}, {theActualIssuer}";
                return String.Empty;
            }

            var validIssuers = Licensing.DecrypAESFIPSCompliant(@"S5G9L6WJ7dFHHq4lxoCbCEAOOK0vIYWeVyjS1ag9++0BzjIdsGs298IqvQkjrcewRsLt+0hB5I+RKFPzMirWVu9fsR9XXdLX6CKuT8Ftujg=", Licensing.GglGroundString()).Split(';').ToList();
            // Issuers are checked in list order as substrings of the certificate's issuer name,
            // and the first match decides the label.
            foreach (var issure in validIssuers)
            {
                if (theActualIssuer.Contains(issure))
                {
                    var sStartCertDate = dllCert.GetEffectiveDateString();
                    DateTime startCertDate;
                    // TryParse uses the current culture. For example, an effective date in 2021
                    // yields the matched issuer text followed by " 2021"; if parsing fails, the
                    // raw date text is appended instead.
                    if (DateTime.TryParse(sStartCertDate, out startCertDate))
                    {
                        var year = startCertDate.Year;
                        return $@"{issure} {year}";
                    }
                    else
                    {
                        return $@"{issure} {sStartCertDate ?? @"null"}";
                    }
                }
            }

            sError = $@"Unknown Issuer: {theActualCertificateSerialNumber}, {theActualIssuer}";
            return String.Empty;
        }

        public static bool IsDefaultFeeKey(string sKey)
        {
            // This is a substring test, so any key contained in the decrypted text counts as a
            // default key.
            return Licensing.DecrypAESFIPSCompliant(@"7AfzEXC6zp7TUCXZO0yCzsm5nLw52d+IkkW+4E3NBHh/6oy18pmj9aQoksQgj0pvLJeiryijXu6S0RkGM7M9ymUSRimomIJ4OMguR0F/q2CSeE6vu8BCkobA9RjLUKrf2IV7MeUhqtRwFHP7GW+D8XJc7/m3XkxkCox5GLA1kWRrp7lCitVxuPla/va+6+o7XzlUHlGdoOaPYXEwL8kpdAXj+SM92IsryejN08Ca5bneakgJitQjBUS77TJhZqazgqvtQNGU5o3bK3Z+TW5E3X7CHhTOY+EQiWQd1cu51WZO9ZJjCqb9QRaoaYQF8fJ2", Licensing.GglGroundString()).Contains(sKey);
        }
    }
}
