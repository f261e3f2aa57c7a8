using OutlookGmailSync.Managers;
using System;
using System.Diagnostics.Contracts;
using Shared.Core;
using System.Diagnostics.CodeAnalysis;

namespace OutlookGmailSync.Core
{
  /// <summary>
  /// Class for storing Email data
  /// </summary>
  public class EmailItem
  {
      /// <summary>
      /// Gets or sets the adress
      /// </summary>
    public string Address { get; set; }
    /// <summary>
    /// Gets or sets the Email type
    /// </summary>
    /// <value>
    /// The Email type
    /// </value>
    public string Type { get; set; }

    /// <summary>
    /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object obj)
    {
      var tmpBase = obj as EmailItem;

      // Only Address decides equality; Type is ignored, so two entries with the same address and
      // different types are equal.
      return this.Address == tmpBase.Address;
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      return $"{Type} - {Address}";
    }
  }
}
