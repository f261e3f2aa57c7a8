/*
 * Holds one instant-messaging address and its type label as plain settable strings.
 */
using System;
using Google.GData.Extensions;

namespace OutlookGmailSync.Core
{
    public class IMItem
    {
        public string Address { get; set; }
        public string Type { get; set; }
		// Constructors
        public IMItem()
        { }
    }
}
