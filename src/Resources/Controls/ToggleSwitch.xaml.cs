/*
 * Implements an on/off switch control. IsOn is a two-way-bindable dependency property whose change
 * callback swaps which label is visible, docks the knob ellipse left or right, colors the track
 * and raises IsOnChanged. A click flips IsOn, so it reaches the visuals through that same
 * callback. Track color also follows IsEnabled, so the enabled-change handler and the IsOn
 * callback apply one on/off/disabled color rule. Brushes come from a color resource dictionary
 * that each constructor loads into static fields shared by all instances.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Welbetor.VZeroSettings.Resources.Controls
{
    public partial class ToggleSwitch : UserControl
    {
        /// <summary>
        /// Default false; WPF runs the callback only when the value actually changes, so a switch
        /// that stays false never runs it.
        /// </summary>
        public static readonly DependencyProperty IsOnProperty =
            DependencyProperty.Register("IsOn", typeof(bool), typeof(ToggleSwitch),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            new PropertyChangedCallback(IsOnChangeFunc)));

        /// <summary>
        /// Default 0.05, in seconds per the Duration description.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("ChangeDuration", typeof(double), typeof(ToggleSwitch),
            new PropertyMetadata(0.05));

        /// <summary>
        /// Static, so every new instance's constructor reassigns the brushes all switches use; they
        /// are null until the first constructor runs.
        /// </summary>
        private static SolidColorBrush OnColor;
        private static SolidColorBrush OffColor;
        private static SolidColorBrush DisableColor;
        private const string COLORS_PATH = "/Resources/Colors.xaml";

        // Constructor
        public ToggleSwitch()
        {
            InitializeComponent();
            var dic = new ResourceDictionary()
            {
                Source = new Uri(COLORS_PATH, UriKind.Relative)
            };
            // The indexer returns null for a missing key and the as-cast gives null for a
            // non-brush, so either leaves the field null.
            OnColor = dic["Colors.C_45"] as SolidColorBrush;
            OffColor = dic["Colors.C_09"] as SolidColorBrush;
            DisableColor = dic["Colors.Disable"] as SolidColorBrush;
        }

        #region Property
        [System.ComponentModel.Category("Switch")]
        [System.ComponentModel.Description("Switch status")]
        public bool IsOn
        {
            get
            {
                return (bool)GetValue(IsOnProperty);
            }

            set
            {
                SetValue(IsOnProperty, value);
            }
        }

        [System.ComponentModel.Category("Switch")]
        [System.ComponentModel.Description("Change Duration (sec)")]
        public double Duration
        {
            get
            {
                return (double)GetValue(DurationProperty);
            }

            set
            {
                SetValue(DurationProperty, value);
            }
        }

        [System.ComponentModel.Category("Switch")]
        [System.ComponentModel.Description("OffLabel string")]
        public string OffString
        {
            get
            {
                // Returns null when the label content is not a string.
                return OffLabel.Content as string;
            }

            set
            {
                OffLabel.Content = value;
            }
        }

        [System.ComponentModel.Category("Switch")]
        [System.ComponentModel.Description("OnLabel string")]
        public string OnString
        {
            get
            {
                return OnLabel.Content as string;
            }

            set
            {
                OnLabel.Content = value;
            }
        }
        #endregion

        /// <summary>
        /// Raised after each IsOn change, once labels, knob and track are updated, with the switch
        /// as sender.
        /// </summary>
        public event EventHandler IsOnChanged;

        private static void IsOnChangeFunc(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var isOn = (bool)e.NewValue;
            var tgl = (ToggleSwitch)target;

            if (isOn)
            {
                tgl.OffLabel.Visibility = Visibility.Hidden;
                tgl.OnLabel.Visibility = Visibility.Visible;
                // Docking the ellipse right moves the knob to the on side of the track.
                DockPanel.SetDock(tgl.uiEllipseToggle, Dock.Right);
                // The track color depends on IsEnabled, on or off, as in
                // UserControl_IsEnabledChanged, which shows the disable color for every disabled
                // switch.
                if (tgl.IsEnabled)
                {
                    tgl.uiBorderTrack.Background = OnColor;
                }
                else
                {
                    tgl.uiBorderTrack.Background = DisableColor;
                }
            }
            else
            {
                tgl.OffLabel.Visibility = Visibility.Visible;
                tgl.OnLabel.Visibility = Visibility.Hidden;
                DockPanel.SetDock(tgl.uiEllipseToggle, Dock.Left);
                // Same rule as the on branch, with OffColor for an enabled switch.
                tgl.uiBorderTrack.Background = tgl.IsEnabled ? OffColor : DisableColor;
            }

            tgl.IsOnChanged?.Invoke(tgl, new EventArgs()); // IsOnChangedイベントを上位コンポーネントに伝達
        }

        private void ButtonToggle_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the dependency property, so the change callback and IsOnChanged follow,
            // and the two-way binding pushes the new value to its source.
            IsOn = !IsOn;
        }

        /// <summary>
        /// Re-applies only the track color; labels and knob position stay as the IsOn callback last
        /// set them.
        /// </summary>
        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsEnabled)
            {
                if (IsOn)
                {
                    uiBorderTrack.Background = OnColor;
                }
                else
                {
                    uiBorderTrack.Background = OffColor;
                }
            }
            else
            {
                uiBorderTrack.Background = DisableColor;
            }
        }
    }
}
