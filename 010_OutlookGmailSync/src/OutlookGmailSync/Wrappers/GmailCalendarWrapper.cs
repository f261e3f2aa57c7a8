/*
 * Declares an empty calendar wrapper whose only member is a parameterless constructor.
 */
using CalendarAPI;
using OutlookGmailSync.Core;
using OutlookGmailSync.Managers;

namespace OutlookGmailSync.Wrappers
{
    public class GmailCalendarWrapper 
    {


        public GmailCalendarWrapper()
            : base()
        {

        }


    }
}
