using Shared.Constants;
using System;
using System.Windows.Data;

namespace Addin.Common.Converters
{
    /// <summary>
    /// Radio-button style binding: true when the bound direction equals the one named by the
    /// parameter.
    /// </summary>
    public class DirectionToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var param = (CalendarSyncSource)Enum.Parse(typeof(CalendarSyncSource), parameter.ToString());
            var val = (CalendarSyncSource)value;
            return param == val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the parameter's value only when the incoming bool is true; the unchecked button
            // leaves the source as it is.
            if (!(bool)value)
                return Binding.DoNothing;
            return (CalendarSyncSource)Enum.Parse(typeof(CalendarSyncSource), parameter.ToString());
        }
    }
}
