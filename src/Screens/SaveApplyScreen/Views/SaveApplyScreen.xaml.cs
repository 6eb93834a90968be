/*
 * Screen that shows a single SaveApplyControl. The constructor empties the uiView panel defined in
 * the XAML and puts the control into it; the control is created on the first read of
 * SaveApplyView. Show and Hide have no work to do for this screen.
 */
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Resources;
using Welbetor.VZeroSettings.Managers.ScreenManager;

namespace Welbetor.VZeroSettings.Screens.SaveApplyScreen.Views
{
    /// <summary>
    /// SaveApplyScreen.xaml の相互作用ロジック
    /// </summary>
    public partial class SaveApplyScreen : UserControl, IScreen
    {
        public SaveApplyControl SaveApplyView
        {
            get
            {
                // The control is created once and the same instance is returned after that, so
                // callers always reach the one placed in uiView.
                if (mSaveApplyView == null)
                {
                    mSaveApplyView = new SaveApplyControl();
                }

                return mSaveApplyView;
            }
        }
        private SaveApplyControl mSaveApplyView = null;

        public SaveApplyScreen()
        {
            InitializeComponent();

            this.uiView?.Children?.Clear();
            this.uiView.Children.Add(SaveApplyView);
        }

        public void Show()
        {

        }

        public void Hide()
        {

        }


        public void ChangeLanguage(CultureInfo culture)
        {
            InitializeComponent();
        }


    }
}
