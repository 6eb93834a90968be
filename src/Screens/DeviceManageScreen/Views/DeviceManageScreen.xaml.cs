/*
 * Screen wrapper that places a single DeviceManageControl in its panel and forwards Show to it, so
 * the firmware tab's state is refreshed each time the screen appears.
 */
using System.Windows;
using System.Windows.Controls;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.CommunicationManager;
using Welbetor.VZeroSettings.Managers.ScreenManager;

using System.Globalization;

namespace Welbetor.VZeroSettings.Screens.DeviceManageScreen.Views
{
    public partial class DeviceManageScreen : UserControl, IScreen
    {
        private DeviceManageControl mDeviceManageView = null;

        /// <summary>
        /// Created on first access and reused afterwards, so the constructor and Show work on the
        /// same instance.
        /// </summary>
        public DeviceManageControl DeviceManageView
        {
            get
            {
                if (mDeviceManageView is null)
                {
                    mDeviceManageView = new DeviceManageControl();
                }
                return mDeviceManageView;
            }
        }

        public DeviceManageScreen()
        {
            InitializeComponent();
            this.uiView?.Children?.Clear();
            this.uiView.Children.Add(this.DeviceManageView);
        }

        public void Show()
        {
            DeviceManageView.Refresh();
        }

        public void Hide()
        {
        }

        public void ChangeLanguage(CultureInfo culture)
        {
            InitializeComponent();
        }


    }
}
