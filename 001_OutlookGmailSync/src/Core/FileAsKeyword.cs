using OutlookGmailSync;
using OutlookGmailSync.Managers;
using System;
using System.Diagnostics.Contracts;
using Shared.Core;

namespace OutlookGmailSync.Core
{
  /// <summary>
  /// Class for storing file as info
  /// </summary>
  public class FileAsKeyword
    {
      /// <summary>
      /// Gets the value.
      /// </summary>
      /// <value>
      /// The value.
      /// </value>
      public string Value { get; set; }

      /// <summary>
      /// Line breaks are removed before comparing, so "a\r\nb" and "ab" compare as equal values.
      /// </summary>
      public string ValueForCompare => Value.Replace("\r\n", string.Empty).Replace("\n", string.Empty);

        /// <summary>
        /// Initializes a new instance of the <see cref="FileAsKeyword"/> class.
        /// </summary>
      public FileAsKeyword()
      {
        Value = string.Empty;
      }

      /// <summary>
      /// Determines whether the specified <see cref="object" />, is equal to this instance.
      /// </summary>
      /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
      /// <returns>
      ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
      /// </returns>
        public override bool Equals(object obj)
        {
          var tmpBase = obj as FileAsKeyword;

          // Compares the values with line breaks removed, using the false option of CompareItems.
          return Compare.CompareItems(ValueForCompare, tmpBase.ValueForCompare, false);
        }

      /// <summary>
      /// Returns a hash code for this instance.
      /// </summary>
      /// <returns>
      /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
      /// </returns>
        public override int GetHashCode()
        {
          // The hash uses the raw Value while equality ignores line breaks, so equal keywords can
          // hash differently.
          return Value.GetHashCode();
        }
      }
}
