/*
 * Shows the self-check diagnosis list. The constructor subscribes to the collector's ListUpdate,
 * and ShowPreparation and HidePreparation start and stop the collector. On each update, the
 * collector's ResultList is copied into a bindable list that serves as the DataContext of
 * uiDiagnosisList.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.TaskManager;
using Welbetor.VZeroSettings.Resources.Controls;

namespace Welbetor.VZeroSettings.Screens.SelfCheckScreen.Views
{
    /// <summary>
    /// SelfCheckControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SelfCheckControl : UserControl
    {
        /// <summary>
        /// Owned by this control and reused across updates; it is cleared and refilled, not
        /// replaced.
        /// </summary>
        private FastObservableCollection<DiagnosisItem> mDiagnosisList = new FastObservableCollection<DiagnosisItem>();
        public SelfCheckControl()
        {
            InitializeComponent();

            Framework.Instance.TaskManager.DiagnosisCollector.ListUpdate += DiagnosisCollector_ListUpdate;
        }

        public void HidePreparation()
        {
            Framework.Instance.TaskManager.DiagnosisCollector.Stop();
        }
        public void ShowPreparation()
        {

            Framework.Instance.TaskManager.DiagnosisCollector.Start();
        }


        /// <summary>
        /// Binds the owned list to the view and returns true in every case.
        /// </summary>
        private bool ShowDiagnosisList()
        {
            this.uiDiagnosisList.DataContext = mDiagnosisList;


            return true;
        }

        private void uiDiagnosisList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void DiagnosisCollector_ListUpdate(object sender, EventArgs e)
        {
            // Rebuilt from scratch on each update, so entries gone from ResultList disappear. Each
            // result is copied into a new DiagnosisItem. The update arrives on the collector's
            // thread, so the bound list is rebuilt on the UI thread.
            Dispatcher.Invoke(() =>
            {
                mDiagnosisList.Clear();

                // ResultList is read inside the UI-thread callback, so the items copied are the
                // ones the collector holds when the callback runs.
                foreach (var diagnosis in Framework.Instance.TaskManager.DiagnosisCollector.ResultList)
                {
                    mDiagnosisList.Add(new DiagnosisItem
                    {
                        HowToString = diagnosis.HowToString,
                        ProblemString = diagnosis.ProblemString,
                        TimeStamp = diagnosis.TimeStamp
                    });
                }

                // Setting the same list again would not count as a DataContext change, so it is
                // cleared to null first to make the bindings read the refilled list.
                uiDiagnosisList.DataContext = null;
                uiDiagnosisList.DataContext = mDiagnosisList;
            });
        }



    }



}
