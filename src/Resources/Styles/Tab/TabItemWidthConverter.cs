/*
 * Computes a tab header width from the first bound value, a TabControl: its width less a margin,
 * split evenly across its tabs, then clamped.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;

namespace Welbetor.VZeroSettings.Resources.Styles.Tab
{
    public class TabItemWidthConverter : IMultiValueConverter
    {
        private const double TAB_DEFAULT = 120.0;
        private const double TAB_DEFAULT2 = 200.0;
        private const double TAB_MIN = 60.0;
        private const double TAB_MARGIN = 15.0;
        /// <summary>
        /// Example: width 500 with 4 tabs gives (500-15)/4 = 121.25, above 120, so 200 is returned;
        /// 10 tabs give 48.5, raised to 60. Zero tabs with width above 15 divide to infinity, which
        /// also returns 200.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var tabControl = values[0] as TabControl;
            var div = (tabControl.ActualWidth - TAB_MARGIN) / tabControl.Items.Count;
            if (div > TAB_DEFAULT)
            {
                return TAB_DEFAULT2;
            }

            if (div < TAB_MIN)
            {
                return TAB_MIN;
            }

            return div;
        }

        /// <summary>
        /// Only the one-way direction is supported; this returns null.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
