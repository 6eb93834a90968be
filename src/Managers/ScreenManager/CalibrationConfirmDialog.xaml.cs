/*
 * Modal confirmation window for calibration whose OK and Cancel buttons store a MessageBoxResult
 * in Result and close it; ShowCalibrationConfirmDialog blocks until then and returns that value,
 * and pressing the left button on the window drags it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Welbetor.VZeroSettings.Managers.ScreenManager
{
    public partial class CalibrationConfirmDialog : Window
    {
        public MessageBoxResult Result { get; set; } = MessageBoxResult.Cancel;

        public CalibrationConfirmDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Modal. Returns OK only through the OK button; the title-bar close, Cancel and any other
        /// way of closing (Alt+F4, for example) give Cancel.
        /// </summary>
        public MessageBoxResult ShowCalibrationConfirmDialog()
        {
            // A closed WPF window cannot be shown again, so each confirmation needs a new
            // instance.
            ShowDialog();
            return this.Result;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Cancel;
            Close();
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
