/*
 * Declares three attached boolean flags, IsValidation, IsProminent and IsConnected, that XAML can
 * set on any element. Each has the static Get/Set accessor pair WPF requires for attached-property
 * syntax in markup and style setters.
 */
using System.Windows;

namespace Welbetor.VZeroSettings.Resources.Styles
{
    public class AttachedProperties
    {
        /// <summary>
        /// Defaults to true, unlike the other two flags, so an element that never sets it reads
        /// true.
        /// </summary>
        public static DependencyProperty IsValidationProperty = DependencyProperty.RegisterAttached(
           "IsValidation", typeof(bool), typeof(AttachedProperties), new PropertyMetadata(true));

        public static bool GetIsValidation(DependencyObject obj)
        {
            // The cast holds for any stored value, since registration restricts the property to
            // bool.
            return ((bool)(obj.GetValue(IsValidationProperty)));
        }

        public static void SetIsValidation(DependencyObject obj, bool value)
        {
            obj.SetValue(IsValidationProperty, value);
        }

        /// <summary>
        /// Defaults to false, as IsConnected does.
        /// </summary>
        public static DependencyProperty IsProminentProperty = DependencyProperty.RegisterAttached(
           "IsProminent", typeof(bool), typeof(AttachedProperties), new PropertyMetadata(false));

        public static bool GetIsProminent(DependencyObject obj)
        {
            return ((bool)(obj.GetValue(IsProminentProperty)));
        }

        public static void SetIsProminent(DependencyObject obj, bool value)
        {
            obj.SetValue(IsProminentProperty, value);
        }

        public static DependencyProperty IsConnectedProperty = DependencyProperty.RegisterAttached(
           "IsConnected", typeof(bool), typeof(AttachedProperties), new PropertyMetadata(false));

        public static bool GetIsConnected(DependencyObject obj)
        {
            return ((bool)(obj.GetValue(IsConnectedProperty)));
        }

        public static void SetIsConnected(DependencyObject obj, bool value)
        {
            obj.SetValue(IsConnectedProperty, value);
        }
    }
}
