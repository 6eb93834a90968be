/*
 * Holds one calibration range of one channel as a bindable row. It keeps the range's zero and full
 * values and the time of the last calibration, owns the start button shown for the row, and raises
 * PropertyChanged so bound views refresh. StartCalibration asks for confirmation, switches the
 * device into test mode through the shared Calibrator, subscribes to its finish event and starts
 * an asynchronous run. The finish handler then either stores the new values or shows a message for
 * the failure status. Clear resets the row to the never-calibrated state.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Welbetor.VZeroSettings.Managers.ScreenManager;
using Welbetor.VZeroSettings.Managers.TaskManager;
using Welbetor.VZeroSettings.Commons;

namespace Welbetor.VZeroSettings.Screens.CalibrationScreen
{
    /// <summary>
    /// Calibration Range Item class with respecting the MVC design principle.
    /// </summary>
    class CalibrationRangeItem : INotifyPropertyChanged
    {
        string mRangeName;
        double mZeroValue;
        double mFullValue;
        DateTime? mLastUpdate;

        /// <summary>
        /// Range index and channel number passed in by the constructor; the index also gives the
        /// range name and is cast to the calibrator's range type when a run starts.
        /// </summary>
        int mRangeIndex;
        int mCh;

        /// <summary>
        /// Cal start button
        /// </summary>
        Button mStartButton;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The setter raises no PropertyChanged, so a name changed after binding is not pushed to
        /// the view.
        /// </summary>
        public string RangeName
        {
            get
            {
                return mRangeName;
            }
            set
            {
                mRangeName = value;
            }
        }

        public double ZeroValue
        {
            get
            {
                return mZeroValue;
            }
            set
            {
                mZeroValue = value;
                // Raises the change for ZeroString, not ZeroValue, so a binding on ZeroString
                // re-reads its getter.
                OnPropertyChanged("ZeroString");
            }
        }

        public string ZeroString
        {
            get 
            {
                // Null until a calibration has finished, so an uncalibrated row shows nothing;
                // once LastUpdate is set the getter returns the calibrator's ValueMaskString, not
                // the stored number.
                if (!LastUpdate.HasValue)
                {
                    return null;
                }
                return Managers.TaskManager.Calibrator.ValueMaskString;
            }
        }

        public double FullValue
        {
            get
            {
                return mFullValue;
            }
            set
            {
                mFullValue = value;
                OnPropertyChanged("FullString");
            }
        }

        public string FullString
        {
            get
            {
                if (!LastUpdate.HasValue)
                {
                    return null;
                }
                return Managers.TaskManager.Calibrator.ValueMaskString;
            }
        }

        public DateTime? LastUpdate
        {
            get 
            {
                return mLastUpdate;
            }
            set
            {
                mLastUpdate = value;
                OnPropertyChanged("LastUpdate");
            }
        }

        public Button StartButton
        {
            get 
            {
                return mStartButton;
            }
            set
            {
                mStartButton = value;
            }
        }

        public CalibrationRangeItem(int ch, int rangeIndex)
        {
            mCh = ch;
            mRangeIndex = rangeIndex;
            
            mRangeName = Framework.Instance.TaskManager.Calibrator.GetRangeName(rangeIndex);
            mLastUpdate = null;

            // Create the button
            mStartButton = new Button();
            // Derives a control name from the range name by replacing spaces and hyphens with
            // underscores, e.g. a name "Range 1-5" gives "uiRange_1_5StartButton".
            mStartButton.Name = "ui" + mRangeName.Replace(' ', '_').Replace('-', '_') + "StartButton";
            mStartButton.Content = Framework.GetString("CalibrationControl.CalibrationButton");
            mStartButton.Padding = new Thickness(20, 0, 20, 0);
            mStartButton.IsEnabled = true;  // always enabled.
            // Stores the range index in Tag, where code that holds only the button can read it.
            mStartButton.Tag = rangeIndex;
        }

        /// <summary>
        /// Only a Cancel result stops here, and any other dialog result goes on; if test mode
        /// cannot be entered an error is shown and no run starts.
        /// </summary>
        public void StartCalibration()
        {
            CalibrationConfirmDialog dialog = new CalibrationConfirmDialog();
            dialog.Owner = ScreenManager.MainWindow;
            dialog.ShowDialog();
            if (dialog.Result == MessageBoxResult.Cancel)
            {
                return;
            }

            if (!Framework.Instance.TaskManager.Calibrator.ChangeTestMode(true, false))
            {
                Util.ShowError(Framework.GetString("CalibrationControl.TestmodeFailed"));
                return;
            }

            // Subscribes before starting the run so the finish event cannot fire with no handler
            // attached; the handler removes itself, so each started run is handled once by this
            // row.
            Framework.Instance.TaskManager.Calibrator.CalibrationFinishedHandler += Calibrator_CalibrationFinishedHandler;
            Framework.Instance.TaskManager.Calibrator.StartCalibrationAsync(mCh, (Managers.TaskManager.Calibrator.RangeType)mRangeIndex);
        }

        // キャリブレーションが終了した時に呼ばれるイベントハンドラ
        private void Calibrator_CalibrationFinishedHandler(object sender, CalibrationProgressEventArgs e)
        {
            // イベントルーチンをハンドラから削除する
            Framework.Instance.TaskManager.Calibrator.CalibrationFinishedHandler -= Calibrator_CalibrationFinishedHandler;

            // On success LastUpdate is set first, so that when ZeroValue and FullValue then raise
            // their string notifications the getters already see a date and return the mask
            // instead of null.
            if (e.Status == Managers.TaskManager.Calibrator.TaskStatus.SuccessfulFinished)
            {
                LastUpdate = e.LastUpdate;
                ZeroValue = e.ZeroValue;
                FullValue = e.FullValue;
                return;
            }

            string message = string.Empty;

            // Canceled is shown as a warning dialog rather than an error, and a status not listed
            // here shows nothing.
            switch (e.Status)
            {
                case Managers.TaskManager.Calibrator.TaskStatus.TaskFailed:
                    message = Framework.GetString("CalibrationControl.ConnectionFailed");
                    Util.ShowError(message);
                    break;

                case Managers.TaskManager.Calibrator.TaskStatus.DeviceFailed:
                    // The error code is cast to byte before it is formatted into the message.
                    message = string.Format(Framework.GetString("CalibrationControl.CalibrationFailed"), (byte)e.ErrorCode);
                    Util.ShowError(message);
                    break;

                case Managers.TaskManager.Calibrator.TaskStatus.CalibrationTimeOut:
                    message = Framework.GetString("CalibrationControl.CalibrationTimeout");
                    Util.ShowError(message);
                    break;

                case Managers.TaskManager.Calibrator.TaskStatus.Canceled:
                    message = Framework.GetString("CalibrationControl.CalibrationCancel");
                    ScreenManager.ShowMessageDialog(System.Windows.MessageBoxButton.OK, message, System.Windows.MessageBoxImage.Warning);
                    break;
            }
        }

        /// <summary>
        /// Sets LastUpdate to null before the values, so the ZeroString and FullString
        /// notifications raised by the setters re-read as null.
        /// </summary>
        public void Clear()
        {
            LastUpdate = null;
            ZeroValue = 0;
            FullValue = 0;
        }
    }
}
