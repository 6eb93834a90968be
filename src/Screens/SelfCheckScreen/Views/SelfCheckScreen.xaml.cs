/*
 * Screen that shows one SelfCheckControl, created on first access, inside its uiView panel. Show
 * and Hide are passed on to the control, so the diagnosis collector is started when the screen is
 * shown and stopped when it is hidden.
 */
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

using Welbetor.VZeroSettings.Managers.ScreenManager;
using Welbetor.VZeroSettings.Screens.SelfCheckScreen.Views;

namespace Welbetor.VZeroSettings.Screens.SelfCheckScreen.Views
{
    /// <summary>
    /// SelfCheckScreen.xaml の相互作用ロジック
    /// </summary>
    public partial class SelfCheckScreen : UserControl, IScreen
    {
        public SelfCheckControl SelfCheckView
        {
            get
            {
                // The control is created once and reused, so Show and Hide act on the same control
                // that the constructor placed in uiView.
                if (mSelfCheckView == null)
                {
                    mSelfCheckView = new SelfCheckControl();
                }

                return mSelfCheckView;
            }
        }
        private SelfCheckControl mSelfCheckView = null;

        public SelfCheckScreen()
        {
            InitializeComponent();

            // The panel is emptied first, so the self-check control becomes its only child.
            this.uiView?.Children?.Clear();
            this.uiView.Children.Add(SelfCheckView);


        }
        public void Show()
        {
            SelfCheckView.ShowPreparation();
        }

        public void Hide()
        {
            SelfCheckView.HidePreparation();
        }

        public void ChangeLanguage(CultureInfo culture)
        {
            InitializeComponent();
        }
    }
}
