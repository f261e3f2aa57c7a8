using System.Collections.Generic;

namespace OutlookGmailSync.Core
{
  /// <summary>
  /// Holds the match score between contacts, the number of properties compared, and the matched
  /// properties.
  /// </summary>
  public class GeneralContactRelationInfo
  {
    /// <summary>
    /// Gets or sets the properties number.
    /// </summary>
    /// <value>The properties number.</value>
    public int PropertiesNumber { get; set; }
    /// <summary>
    /// Gets or sets the score.
    /// </summary>
    /// <value>The score.</value>
    public int Score { get; set; }
    /// <summary>
    /// Gets the score by property.
    /// </summary>
    /// <value>The score by property.</value>
    public double ScoreByProperty
    {
      get
      {
        if (PropertiesNumber == 0)
        {
          return 0;
        }
        // Average score per property, for example Score 7 over 2 properties gives 3.5; zero
        // properties give 0.
        return (1.0 * Score) / PropertiesNumber;
      }
    }
    public List<KeyValuePair<string, int>> EgualProperties = new List<KeyValuePair<string, int>>();

    /// <summary>
    /// Initializes a new instance of the <see cref="GeneralContactRelationInfo"/> class.
    /// </summary>
    public GeneralContactRelationInfo()
    {
      Score = 0;
      PropertiesNumber = 0;
    }

  }
}
