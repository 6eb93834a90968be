/*
 * Hosts one lazily created CalibrationControl as the screen's content and implements IScreen by
 * forwarding Reset and Show to it, with Show refreshing the channel tabs. Hide calls the
 * calibrator's ChangeTestMode with both flags false, and ChangeLanguage re-runs
 * InitializeComponent.
 */
using System.Windows.Controls;
using System.Globalization;

using Welbetor.VZeroSettings.Managers.ScreenManager;
using Welbetor.VZeroSettings.Resources.Controls;

namespace Welbetor.VZeroSettings.Screens.CalibrationScreen.Views
{
    public partial class CalibrationScreen : UserControl, IScreen
    {
        #region Views
        private CalibrationControl mCalibrationView;
        public CalibrationControl CalibrationView
        {
            get
            {
                // Created on first access and reused after that.
                if (mCalibrationView == null)
                {
                    mCalibrationView = new CalibrationControl();
                }
                return mCalibrationView;
            }
        }
        #endregion

        public CalibrationScreen()
        {
            InitializeComponent();

            // Empties the host panel so the calibration view is its only child.
            uiView?.Children?.Clear();
            uiView.Children.Add(CalibrationView);
        }

        public void Reset()
        {
            CalibrationView?.Reset();
        }

        public void Show()
        {
            // Update tab for connection
            CalibrationView?.UpdateChTab();
        }

        public void Hide()
        {
            // Runs on every hide, through the shared Framework task manager.
            Framework.Instance.TaskManager.Calibrator.ChangeTestMode(false, false);
        }

        public void ChangeLanguage(System.Globalization.CultureInfo culture)
        {
            this.InitializeComponent();
        }
    }
}
