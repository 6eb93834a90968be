/*
 * Hosts the device management tabs, one for firmware update and one for factory initialization,
 * and shows the selected tab's guide text and header above the tab control.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Welbetor.VZeroSettings.Commons;

namespace Welbetor.VZeroSettings.Screens.DeviceManageScreen.Views
{
    public partial class DeviceManageControl : UserControl
    {
        private UpdateFirmControl mUpdateFirmControl = null;
        private InitializeControl mInitializeControl = null;
        public ObservableCollection<TabItemContent> TabItemContentList { get; set; } = new ObservableCollection<TabItemContent>();

        public DeviceManageControl()
        {
            InitializeComponent();

            this.DataContext = this;

            mUpdateFirmControl = new UpdateFirmControl();
            mInitializeControl = new InitializeControl();

            // Each entry copies the control's localized title and header once, at construction.
            TabItemContentList.Add(new TabItemContent() { TitleGuide = mUpdateFirmControl.TitleGuide, TabHeader = mUpdateFirmControl.TabHeader, ContentUI = mUpdateFirmControl });
            TabItemContentList.Add(new TabItemContent() { TitleGuide = mInitializeControl.TitleGuide, TabHeader = mInitializeControl.TabHeader, ContentUI = mInitializeControl });
        }

        // 更新ボタンの状態更新
        public void Refresh()
        {
            mUpdateFirmControl.RefreshState();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The as-cast gives null for any other item type, in which case the header texts are
            // left as they were.
            var item = this.uiTab.SelectedItem as DeviceManageControl.TabItemContent;
            if (item != null)
            {
                this.uiTitleGuide.Text = item.TitleGuide;
                this.uiTitleAdditional.Text = item.TabHeader;
            }
        }

        /// <summary>
        /// Plain data for one tab without change notification, so edits made after the tab is bound
        /// are not shown.
        /// </summary>
        public class TabItemContent
        {
            public string TitleGuide { get; set; }
            public string TabHeader { get; set; }
            public UserControl ContentUI { get; set; }
        }
    }
}
