using OutlookGmailSync;
using OutlookGmailSync.Managers;
using System;
using System.Diagnostics.Contracts;
using Shared.Core;

namespace OutlookGmailSync.Core
{
  /// <summary>
  /// Class for storing Web page data
  /// </summary>
  public class WebItem
  {
      /// <summary>
      /// Gets or sets the adress
      /// </summary>
    public string Address { get; set; }

    /// <summary>
    /// Gets or sets the type
    /// </summary>
    /// <value>
    /// The web page type
    /// </value>
    public string Type { get; set; }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      // Formats as "Type - Address".
      return $"{Type} - {Address}";
    }
  }
}
