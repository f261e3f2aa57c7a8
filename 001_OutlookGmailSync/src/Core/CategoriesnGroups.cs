using OutlookGmailSync.Managers;
using System.Diagnostics.Contracts;
using Shared.Core;

namespace OutlookGmailSync.Core
{
  /// <summary>
  /// Class for storing categories data
  /// </summary>
  public class CategoriesnGroups
  {
      /// <summary>
      /// Gets or sets the name.
      /// </summary>
      /// <value>
      /// The name.
      /// </value>
      public string Name { get; set; }

      /// <summary>
      /// Gets or sets the group identifier.
      /// </summary>
      /// <value>
      /// The group identifier.
      /// </value>
      public string GroupID { get; set; }

      /// <summary>
      /// Returns a <see cref="System.String" /> that represents this instance.
      /// </summary>
      /// <returns>
      /// A <see cref="System.String" /> that represents this instance.
      /// </returns>
      public override string ToString()
        {
          // Formats as "Name - GroupID".
          return Name + " - " + GroupID;
        }

      /// <summary>
      /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
      /// </summary>
      /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
      /// <returns>
      ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
      /// </returns>
        public override bool Equals(object obj)
        {
          var tmpBase = obj as CategoriesnGroups;

          // Only Name takes part in equality; GroupID is ignored.
          return Compare.CompareItems(this.Name, tmpBase.Name, false);
        }
      }
}
