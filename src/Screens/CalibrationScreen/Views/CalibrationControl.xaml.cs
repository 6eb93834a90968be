/*
 * Builds the calibration page as one tab per channel, each tab holding a
 * CalibrationChannelControl, and exposes both lists for binding by setting itself as DataContext.
 * UpdateChTab later refreshes each tab's enabled state and tag from the local settings. Reset
 * clears every channel and disables all tabs. The Initialize button wipes the device's calibration
 * data in the background and clears the channel values on success.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.TaskManager;
using Welbetor.VZeroSettings.Managers.ScreenManager;
using System.Collections.ObjectModel;

namespace Welbetor.VZeroSettings.Screens.CalibrationScreen.Views
{
    public partial class CalibrationControl : UserControl
    {
        // 校正タブ情報リスト
        public ObservableCollection<StandardTabItemContent> CalibrationTabItemContentList { get; set; } = new ObservableCollection<StandardTabItemContent>();

        // 校正コントロールリスト
        public ObservableCollection<CalibrationChannelControl> ChannelControlList { get; set; } = new ObservableCollection<CalibrationChannelControl>();

        public CalibrationControl()
        {
            // InitializeChTab fills both lists before DataContext is set, so the first binding
            // already sees every tab.
            InitializeComponent();
            InitializeChTab();
            this.DataContext = this;
        }

        // 校正ページを更新する
        public void UpdateChTab() 
        {
            // CHの数繰り返し
            for (int ch = 1; ch <= Const.ChannelMax; ch++)
            {
                // Channels are numbered from 1 while list positions start at 0; this relies on
                // InitializeChTab having added one entry per channel in order, e.g. channel 3 maps
                // to index 2.
                int i = ch - 1;

                // 表示有効かの取得
                var enabled = Framework.Instance.SettingsManager.IsChEnabledLocal(ch);
                // チャネルのタグの取得
                var tag = Framework.Instance.SettingsManager.GetChTagLocal(ch);

                // 有効なchだけ表示
                CalibrationTabItemContentList[i].TabItemIsEnabled = enabled;
        
                // Tag名の設定
                CalibrationTabItemContentList[i].TagName = tag;
            }
        }

        // 校正ページをリセットする
        public void Reset()
        {
            // Keeps both lists' sizes and only clears values, disables each tab and blanks its
            // tag.
            foreach (var item in this.ChannelControlList)
            {
                item.ClearValues();
            }
            foreach (var item in this.CalibrationTabItemContentList)
            {
                item.TabItemIsEnabled = false;
                item.TagName = string.Empty;
            }
        }

        // 校正画面の各chタブの中身を作成
        bool InitializeChTab()
        {
            // CHの数繰り返し
            for (int ch = 1; ch <= Const.ChannelMax; ch++)
            {                
                // CHのUIを追加
                this.ChannelControlList.Add(new CalibrationChannelControl(ch));

                // タブUI内の要素を追加
                CalibrationTabItemContentList.Add(new StandardTabItemContent()
                {
                    TabItemIsEnabled = Framework.Instance.SettingsManager.IsChEnabledLocal(ch),
                    Channel = ch,
                    TagName = string.Empty,
                    ContentUI = this.ChannelControlList[ch - 1]
                });
            }

            // Both lists now hold Const.ChannelMax entries, and the tab for channel ch shows
            // ChannelControlList[ch - 1].
            return true;
        }

        /// <summary>
        /// When the user clicks the Initialize button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void InitializeButton_Click(object sender, RoutedEventArgs e)
        {
            // Confirmation dialog.
            // "The calibration data will be initialized. Do you want to proceed?"
            var answer = ScreenManager.ShowMessageDialog(
                System.Windows.MessageBoxButton.YesNo,
                Framework.GetString("CalibrationControl.InitializeConfirm"),
                System.Windows.MessageBoxImage.Warning);
            // Any answer other than No or Cancel proceeds.
            if (answer == MessageBoxResult.Cancel || answer == MessageBoxResult.No)
            {
                return;
            }

            // The device must be switched into test mode first; on failure an error is shown and
            // StartInitialize is not called.
            if (!Framework.Instance.TaskManager.Calibrator.ChangeTestMode(true, false))
            {
                // Communication failed
                Util.ShowError(Framework.GetString("CalibrationControl.TestmodeFailed"));
                return;
            }
            // StartInitialize runs on a worker thread so the window stays responsive; the code
            // after await resumes on the UI thread, where the channel controls can be touched.
            bool successful = await Task.Run(() =>
            {
                return Framework.Instance.TaskManager.Calibrator.StartInitialize();
            });

            if (successful)
            {
                // UI clear
                foreach (var item in this.ChannelControlList)
                {
                    // Only the channel values are cleared; tab states and tags are kept, unlike
                    // Reset.
                    item.ClearValues();
                }
            }
            else
            {
                // "Initialization failed."
                ScreenManager.AbortProgressDialog();
                Util.ShowError(Framework.GetString("CalibrationControl.InitializeFailed"));
            }
        }
    }
}
