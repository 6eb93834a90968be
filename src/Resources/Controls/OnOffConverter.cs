/*
 * Converts between the strings "ON"/"OFF" and a bool for WPF bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welbetor.VZeroSettings.Resources.Controls
{
    public class OnOffConverter : IValueConverter
    {
        /// <summary>
        /// Any non-string, including null, gives false; only the exact, case-sensitive "ON" gives
        /// true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return false;
            }
            return ((string)value == "ON") ? true : false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxes value to bool, so null or a non-bool throws.
            return ((bool)value) ? "ON" : "OFF";
        }
    }
}
