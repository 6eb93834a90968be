using System.Windows.Controls;

namespace Welbetor.VZeroSettings.Screens.CalibrationScreen
{
    /// <summary>
    /// Calibration Start button class with respecting the MVC design principle.
    /// </summary>
    class StartButton : Button
    {
        CalibrationRangeItem Owner { get; set; }

        public StartButton(CalibrationRangeItem owner)
        {
            Owner = owner;
        }

        public void ForceClick()
        {
            // This goes straight to the owning range item, bypassing the button's own Click
            // routing.
            Owner.StartCalibration();
        }
    }
}
