using System.Collections.Generic;

namespace OutlookGmailSync.Core
{
  /// <summary>
  /// Groups contacts that belong together, together with their comparison info and flags for the
  /// update passes.
  /// </summary>
  public class GeneralContactRelation
  {
    /// <summary>
    /// Gets or sets the compare information ()
    /// </summary>
    /// <value>The compare information.</value>
    public GeneralContactRelationInfo CompareInfo { get; set; }
    /// <summary>
    /// Gets or sets the contacts.
    /// </summary>
    /// <value>The contacts.</value>
    public List<GeneralContact> Contacts { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether [updated by google iteration].
    /// </summary>
    /// <value><c>true</c> if [updated by google iteration]; otherwise, <c>false</c>.</value>
    public bool UpdatedByGoogleIteration { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether [skip update by outlook iteration].
    /// </summary>
    /// <value><c>true</c> if [skip update by outlook iteration]; otherwise, <c>false</c>.</value>
    public bool SkipUpdateByOutlookIteration { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="GeneralContactRelation"/> class.
    /// </summary>
    public GeneralContactRelation()
    {
      this.CompareInfo = new GeneralContactRelationInfo();
      this.Contacts = new List<GeneralContact>();
      this.UpdatedByGoogleIteration = false;
      this.SkipUpdateByOutlookIteration = false;
    }
  }
}
