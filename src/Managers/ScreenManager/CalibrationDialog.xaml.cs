/*
 * Shows the result of a calibration step in a modal window and reports whether the user confirmed
 * it. ShowCalibrationDialog sets DialogMode, whose setter fills the labels and buttons with
 * localized text from Framework.GetString and, for FullResult, reveals the fourth line and sizes
 * three rows; it then blocks in ShowDialog until a button closes the window, and returns Result.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welbetor.VZeroSettings.Managers.TaskManager;

namespace Welbetor.VZeroSettings.Managers.ScreenManager
{
    public partial class CalibrationDialog : Window
    {
        public enum Mode
        {
            ZeroResult = 0,
            FullResult = 1
        }
        private Mode mDialogMode;

        public string DialogTitle { get; set; } = string.Empty;
        public MessageBoxResult Result { get; set; } = MessageBoxResult.Cancel;

        public CalibrationDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read by the DialogMode setter, so it must be set before DialogMode or
        /// ShowCalibrationDialog, or the first title line gets the earlier value.
        /// </summary>
        public string RangeName { get; set; }

        public Mode DialogMode
        {
            get { return this.mDialogMode; }
            set
            {
                this.mDialogMode = value;
                if (this.mDialogMode == Mode.ZeroResult)
                {
                    this.uiLine1Title.Content = this.RangeName;
                    this.uiLine1Desc.Content = Framework.GetString("CalibrationControl.ResultDialog.State.ZeroFinised");
                    this.uiOrder.Content = Framework.GetString("CalibrationControl.ResultDialog.NextGuidance");
                    this.uiConfirmButton.Content = Framework.GetString("CalibrationControl.ResultDialog.NextButton");
                    this.uiCancelButton.Content = Framework.GetString("Common.Button.Cancel");
                }
                else
                {
                    this.uiLine1Title.Content = this.RangeName;
                    this.uiLine1Desc.Content = Framework.GetString("CalibrationControl.ResultDialog.State.FullFinised");
                    this.uiLine3Title.Content = Framework.GetString("CalibrationControl.ResultDialog.ZeroLabel");
                    this.uiLine4Title.Content = Framework.GetString("CalibrationControl.ResultDialog.FullLabel");
                    // The ZeroResult branch does not hide these again, so once FullResult has been
                    // set they stay visible on this window.
                    this.uiLine4Title.Visibility = Visibility.Visible;
                    this.uiLine4Deli.Visibility = Visibility.Visible;
                    this.uiLine4Desc.Visibility = Visibility.Visible;
                    // Each of the three rows gets a fixed height of 30 device-independent units.
                    this.uiRowDefLine3.Height = new GridLength(30);
                    this.uiRowDefLine4.Height = new GridLength(30);
                    this.uiRowDefLine5.Height = new GridLength(30);
                    this.uiOrder.Content = Framework.GetString("CalibrationControl.ResultDialog.FullGuidance");
                    this.uiConfirmButton.Content = Framework.GetString("CalibrationControl.ResultDialog.ConfirmButton");
                    this.uiCancelButton.Content = Framework.GetString("CalibrationControl.ResultDialog.Cancel");
                }
            }
        }

        public MessageBoxResult ShowCalibrationDialog(Mode mode, double zeroValue, double fullValue = 0.0)
        {
            // Setting the mode runs the setter, which reads RangeName; since a closed WPF window
            // cannot be shown again, each call needs a new CalibrationDialog.
            this.DialogMode = mode;
            this.uiLine3Desc.Content = Calibrator.ValueMaskString;
            this.uiLine4Desc.Content = Calibrator.ValueMaskString;
            // ShowDialog blocks until a button closes the window. Result then holds OK or Cancel,
            // and Cancel if closed any other way.
            this.ShowDialog();
            return this.Result;
        }

        /// <summary>
        /// Closes without touching Result, so it keeps its current value, Cancel unless set earlier.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        #region "--- ボタンイベント ---"

        private void uiCancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Cancel;
            this.Close();
        }
        private void uiOKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.OK;
            this.Close();
        }
        #endregion
    }
}
