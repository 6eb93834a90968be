/*
 * Home screen with no state of its own: Show and Hide do nothing, and a language change simply
 * reruns InitializeComponent to reload the XAML.
 */
using System.Globalization;
using System.Windows.Controls;
using Welbetor.VZeroSettings.Managers.ScreenManager;

namespace Welbetor.VZeroSettings.Screens.HomeScreen.Views
{
    public partial class HomeScreen : UserControl, IScreen
    {
        public HomeScreen()
        {
            InitializeComponent();
        }
        public void Show() { }
        public void Hide() { }

        public void ChangeLanguage(CultureInfo culture)
        {
            InitializeComponent();
        }
    }
}
