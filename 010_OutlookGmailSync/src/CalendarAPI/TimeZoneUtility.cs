using System;

namespace CalendarAPI
{
    /// <summary>
    /// Turns the time zone names Google uses (tz database ids such as "Europe/Berlin") into the
    /// system's time zones and back.
    /// </summary>
    public class TimeZoneUtility
    {
        private static TimeZoneUtility instance;

        public static TimeZoneUtility Instance
        {
            get { return instance ?? (instance = new TimeZoneUtility()); }
        }

        /// <summary>
        /// The settings folder of the running job.
        /// </summary>
        public string SettingsFolderPath { get; set; }

        /// <summary>
        /// The system time zone with that id; the local time zone when the name is empty or the
        /// system doesn't know it.
        /// </summary>
        public TimeZoneInfo GetTimeZoneByName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return TimeZoneInfo.Local;
            }
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(name);
            }
            catch (TimeZoneNotFoundException)
            {
                return TimeZoneInfo.Local;
            }
        }

        public string GetTimeZoneName(TimeZoneInfo timeZone)
        {
            return (timeZone ?? TimeZoneInfo.Local).Id;
        }
    }
}
