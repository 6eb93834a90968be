/*
 * Shows one channel's calibration ranges as data grid rows and starts a range's calibration when a
 * button in its row is pressed. The constructor stores the channel, builds one
 * CalibrationRangeItem per range index from 0 to Calibrator.RangeTypeMax inclusive, and binds the
 * grid to that collection. A preview mouse handler climbs the visual tree from the click to the
 * nearest Button and calls StartCalibration on the range item held in its Tag. ClearValues resets
 * every row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

using Welbetor.VZeroSettings.Managers.TaskManager;


namespace Welbetor.VZeroSettings.Screens.CalibrationScreen.Views
{
    public partial class CalibrationChannelControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string name)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public CalibrationChannelControl(int ch)
        {
            // The control is its own DataContext, so its XAML bindings resolve against its own
            // properties.
            this.DataContext = this;

            // Must be set before InitializeRangeList, which passes it to each row item.
            mCh = ch;
            InitializeComponent();

            InitializeRangeList();
        }

        public void ClearValues()
        {
            foreach (CalibrationRangeItem item in mRangeList)
            {
                item.Clear();
            }
        }

        #region Multi columns DataGrid

        private bool InitializeRangeList()
        {
            for (int n = 0; n <= Calibrator.RangeTypeMax; n++)
            {
                mRangeList.Add(new CalibrationRangeItem(mCh, n));
            }

            // Only the grid is bound to the range list; the rest of the control keeps itself as
            // DataContext.
            uiRangeList.DataContext = mRangeList;

            return true;
        }

        private ObservableCollection<CalibrationRangeItem> mRangeList = new ObservableCollection<CalibrationRangeItem>();

        #endregion

        #region Button Cell

        private int mCh;

        private void uiRangeList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DataGrid grid = sender as DataGrid;
            DependencyObject dep = e.OriginalSource as DependencyObject;
            MouseButton button = e.ChangedButton;

            if (grid == null || button != MouseButton.Left)
            {
                return;
            }

            // n counts climb steps; reaching 500 is treated as no button found.
            int n = 0;
            try
            {
                do
                {
                    n++;
                    // The do-while never tests the click source itself, only its ancestors.
                    dep = VisualTreeHelper.GetParent(dep);
                } while ((dep != null) && !(dep is Button) && (n < 500));    // Prevent of Deadlock loop
            }
            catch (System.Exception ex)
            {
                // If GetParent throws, dep keeps the last element reached, so the as-casts below
                // start nothing unless it is a Button.
                Framework.Instance.LogManager.DebugLog(ex.Message);
            }

            // Check and raise Calibration
            if ((dep != null) && (n < 500))
            {
                (((dep as Button)?.Tag) as CalibrationRangeItem)?.StartCalibration();
            }
        }

        #endregion
    }
}
