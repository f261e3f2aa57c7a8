using System;
using System.Windows.Data;
using Shared.Constants;

namespace Addin.Common.Converters
{
    /// <summary>
    /// Same pattern as DirectionToBoolConverter, but for proxy types.
    /// </summary>
    public class ProxyTypeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var param = (EnumProxyType)Enum.Parse(typeof(EnumProxyType), parameter.ToString());
            var val = (EnumProxyType)value;
            return param == val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The incoming bool is ignored; the parameter's proxy type is always returned.
            return (EnumProxyType)Enum.Parse(typeof(EnumProxyType), parameter.ToString());
        }
    }
}
