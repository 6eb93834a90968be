/*
 * A WPF user control that builds eight channel controls, wraps each in a tab item, and shows them
 * as channel tabs with this control as its own data context. The constructor must build the lists
 * before it sets the tab headers, because the header update indexes into the tab list. An
 * edit-mode change from outside is passed on through EditModeNotifyEvent to all eight channel
 * controls, and then the tab headers are refreshed. A cycle value changed in one channel is pushed
 * to every other channel through PropagateCycleChange.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Welbetor.VZeroSettings.Commons;

namespace Welbetor.VZeroSettings.Screens.SettingsScreen.Views
{
    /// <summary>
    /// InputAnalogControl.xaml の相互作用ロジック
    /// </summary>
    public partial class InputAnalogControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Delegate of notify edit mode changed event.
        /// </summary>
        /// <param name="isEditMode">true: edit mode, false: save mode</param>
        public delegate void EditModeNotifyEventHandler(bool isEditMode);
        /// <summary>
        /// Each of the eight channel controls subscribes to this event in Initialize, and
        /// SettingScreen_EditModeChanged raises it.
        /// </summary>
        public event EditModeNotifyEventHandler EditModeNotifyEvent;

        /// <summary>
        /// Tab Control Item Contents.
        /// </summary>
        public ObservableCollection<StandardTabItemContent> TabItemContentList { get; set; } = new ObservableCollection<StandardTabItemContent>();        

        /// <summary>
        /// Channel Control list.
        /// </summary>
        public ObservableCollection<ChannelControl> ChannelControlList { get; set; } = new ObservableCollection<ChannelControl>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public InputAnalogControl()
        {
            InitializeComponent();

            // Pointing the data context at this control lets bindings resolve against its own
            // properties, such as TabItemContentList.
            this.DataContext = this;

            // Initialize must run before UpdateChTab, because UpdateChTab reads
            // TabItemContentList[i]; with an empty list that read throws
            // ArgumentOutOfRangeException.
            Initialize();
            UpdateChTab();

            uiTab.SelectedIndex = 0;
        }

        /// <summary>
        /// The originator is skipped so that it does not receive its own value again. For example,
        /// if channel 3 reports 100, every other control in the list gets ForceCycleChange(100).
        /// </summary>
        public void PropagateCycleChange(ChannelControl originator, int newValue)
        {
            foreach (var childControl in ChannelControlList)
            {
                if (childControl != originator)
                {
                    childControl.ForceCycleChange(newValue);
                }
            }
        }

        #region MenuItem Source changed event

        /// <summary>
        /// Whenever the source changes, the view jumps back to the first channel tab.
        /// </summary>
        public void SourceChanged()
        {
            uiTab.SelectedIndex = 0;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Initialize view.
        /// </summary>
        /// <returns>true: success</returns>
        private bool Initialize()
        {
            // create channel control list.
            ChannelControlList.Add(new ChannelControl(1, this));
            ChannelControlList.Add(new ChannelControl(2, this));
            ChannelControlList.Add(new ChannelControl(3, this));
            ChannelControlList.Add(new ChannelControl(4, this));
            ChannelControlList.Add(new ChannelControl(5, this));
            ChannelControlList.Add(new ChannelControl(6, this));
            ChannelControlList.Add(new ChannelControl(7, this));
            ChannelControlList.Add(new ChannelControl(8, this));

            // create tab controls.
            for (int i = 0; i < Const.ChannelMax; i++)
            {
                // Tabs use 1-based channel numbers, so i = 0 gives channel 1 with content
                // ChannelControlList[0]. This loop assumes Const.ChannelMax is no larger than the
                // eight controls added above; otherwise the indexing fails.
                int ch = i + 1;

                TabItemContentList.Add(new StandardTabItemContent()
                {
                    Channel = ch,
                    TabItemIsEnabled = true,
                    ContentUI = ChannelControlList[i],
                });
            }

            // set edit mode notify event.
            EditModeNotifyEvent += new EditModeNotifyEventHandler(ChannelControlList[0].SettingScreen_EditModeChanged);
            // Handlers of a multicast event run in the order they were added, so channel 1 is
            // notified first and channel 8 last.
            EditModeNotifyEvent += new EditModeNotifyEventHandler(ChannelControlList[1].SettingScreen_EditModeChanged);
            EditModeNotifyEvent += new EditModeNotifyEventHandler(ChannelControlList[2].SettingScreen_EditModeChanged);
            EditModeNotifyEvent += new EditModeNotifyEventHandler(ChannelControlList[3].SettingScreen_EditModeChanged);
            EditModeNotifyEvent += new EditModeNotifyEventHandler(ChannelControlList[4].SettingScreen_EditModeChanged);
            EditModeNotifyEvent += new EditModeNotifyEventHandler(ChannelControlList[5].SettingScreen_EditModeChanged);
            EditModeNotifyEvent += new EditModeNotifyEventHandler(ChannelControlList[6].SettingScreen_EditModeChanged);
            EditModeNotifyEvent += new EditModeNotifyEventHandler(ChannelControlList[7].SettingScreen_EditModeChanged);

            // No path here returns false, so callers always get true.
            return true;
        }

        /// <summary>
        /// Update channel header for language change.
        /// </summary>
        public void UpdateChTab()
        {
            // This runs at construction and again after every edit-mode change, and it needs at
            // least Const.ChannelMax tab items to exist.
            for (int i = 0; i < Const.ChannelMax; i++)
            {
                int ch = i + 1;

                // get CH label
                TabItemContentList[i].TagName = Framework.Instance.SettingsManager.GetChTagLocal(ch);
            }
        }

        #endregion

        #region EventHandler
        /// <summary>
        /// The handler is empty, so selecting a tab has no side effects here.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// Invoke edit mode notify event.
        /// </summary>
        /// <param name="isEditMode">true: edit mode, false: save mode</param>
        public void SettingScreen_EditModeChanged(bool isEditMode)
        {
            //invoke event.
            EditModeNotifyEvent?.Invoke(isEditMode);

            //change channel header
            UpdateChTab();
        }
    }    
}
