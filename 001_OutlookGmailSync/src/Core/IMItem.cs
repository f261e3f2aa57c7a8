using OutlookGmailSync.Managers;
using System;
using System.Diagnostics.Contracts;
using Shared.Core;

namespace OutlookGmailSync.Core
{
  /// <summary>
  /// Class for storing IM data, such as skype
  /// </summary>
  public class IMItem
  {
      /// <summary>
      /// Gets or sets the adress
      /// </summary>
    public string Address { get; set; }
    /// <summary>
    /// Gets or sets the type
    /// </summary>
    /// <value>
    /// The instant messaging type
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
