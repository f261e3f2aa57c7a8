/*
 * Groups the contacts judged related to one contact, together with a match score. ScoreByProperty
 * averages Score over PropertiesNumber: a Score of 6 over 4 properties gives 1.5, and zero
 * properties gives 0 instead of dividing by zero.
 */
using System.Collections.Generic;

namespace OutlookGmailSync.Core
{
    public class GeneralContactRelationInfo
    {
        public int PropertiesNumber { get; set; }
        public int Score { get; set; }
        public double ScoreByProperty
        {
            get
            {
                if (PropertiesNumber == 0) return 0;
                return 1.0*Score/PropertiesNumber;
            }
        }

        public GeneralContactRelationInfo()
        {
            Score = 0;
            PropertiesNumber = 0;
        }
    }

    public class GeneralContactRelation
    {
        public GeneralContactRelationInfo CompareInfo { get; set; }
        public List<GeneralContact> Contacts { get; set; }

        public GeneralContactRelation()
        {
            CompareInfo = new GeneralContactRelationInfo();
            Contacts = new List<GeneralContact>();
        }
    }
}
