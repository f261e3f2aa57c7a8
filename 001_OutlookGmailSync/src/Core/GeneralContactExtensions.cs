using OutlookGmailSync.Managers;
using System.Collections.Generic;
using Shared.Core;
using System;
using Google.GData.Client;

namespace OutlookGmailSync.Core
{
  /// <summary>
  /// Class for comparing contacts, not equals (like equals but in opposite) and so on
  /// </summary>
  public class IsTheSameContactComparer : IEqualityComparer<GeneralContact>
  {
    /// <summary>
    /// Equalses the specified x.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns></returns>
    public bool Equals(GeneralContact x, GeneralContact y)
    {
      // Equality is delegated to IsTheSameContact.
      return x.IsTheSameContact(y);
    }

      /// <summary>
      /// Gets the hash code.
      /// </summary>
      /// <param name="obj">The object.</param>
      /// <returns></returns>
    public int GetHashCode(GeneralContact obj)
    {
      // The hash comes from the comparer instance and never from the contact, so every contact
      // gets the same hash and hashed lookups fall back to Equals.
      return this.GetHashCode();
    }
  }

  public class GetChangedContacts : IEqualityComparer<GeneralContact>
  {
    /// <summary>
    /// Equalses the specified x.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns></returns>
    public bool Equals(GeneralContact x, GeneralContact y)
    {
      // Matches pairs that are the same contact but whose data differ.
      return x.IsTheSameContact(y) && !x.Equals(y);
    }

      /// <summary>
      /// Gets the hash code.
      /// </summary>
      /// <param name="obj">The object.</param>
      /// <returns></returns>
      public int GetHashCode(GeneralContact obj)
    {
      // Returns the comparer's own hash, identical for every contact.
      return this.GetHashCode();
    }
  }
}
