/*
 * Maps an EnumProxyType to a bool for radio-button bindings. Convert is true when the bound value
 * equals the type named by the parameter, and ConvertBack returns that named type when the button
 * is checked.
 */
using System;
using System.Windows.Data;
using Shared.Constants;

namespace Addin.Common.Converters
{
    public class ProxyTypeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter must be an EnumProxyType member name, or Enum.Parse throws.
            var param = (EnumProxyType)Enum.Parse(typeof(EnumProxyType), parameter.ToString());
            var val = (EnumProxyType)value;
            return param == val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the checked button writes its proxy type back; the one it unchecks writes nothing.
            if (!(bool)value)
                return Binding.DoNothing;
            return (EnumProxyType)Enum.Parse(typeof(EnumProxyType), parameter.ToString());
        }
    }
}
