/*
 * Bundles two callbacks: one turning a Uri into a Stream, one GroupDepotDelegate.
 */
namespace OutlookGmailSync.Core
{
	using System.IO;
	using System;

	public class GoogleContactInfoFunctions
	{
		public Func<Uri, Stream> getPhoto { get; set; }
		public GroupDepotDelegate getGroup { get; set; }
	}

}
