/*
 * Holds one e-mail address and its type label as plain settable strings.
 */
using System;
using Google.GData.Extensions;

namespace OutlookGmailSync.Core
{
    public class EmailItem
    {
        public string Address { get; set; }
        public string Type { get; set; }

        // Constructors
        public EmailItem()
        { }
    }
}
