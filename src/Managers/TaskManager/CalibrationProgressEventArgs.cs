/*
 * Carries one calibration progress snapshot: task status, result code, full and zero values, and
 * the time of the last update. Clear returns every field to the stopped, successful, zero default.
 */
using System;

using System.Threading.Tasks;
using System.Windows.Controls;



namespace Welbetor.VZeroSettings.Managers.TaskManager
{
    public class CalibrationProgressEventArgs : EventArgs
    {
        public Calibrator.TaskStatus Status;
        public Calibrator.CalibrationResultCode ErrorCode;
        public double FullValue = 0.0;
        public double ZeroValue = 0.0;
        public DateTime LastUpdate = DateTime.MinValue;

        public void Clear()
        {
            this.Status = Calibrator.TaskStatus.Stop;
            this.ErrorCode = Calibrator.CalibrationResultCode.Success;
            this.FullValue = 0.0;
            this.ZeroValue = 0.0;
            this.LastUpdate = DateTime.MinValue;
        }
    }
}
