/*
 * Hosts the main window, where a left menu maps each menu control to one screen object created
 * with the window. ShowScreen swaps the displayed screen by hiding the current one before showing
 * the next. Connecting runs a dialog and copies its choices into the shared SettingsManager. It
 * then connects on a worker thread and loads the device settings into the settings screen.
 * Disconnecting first returns to the home screen so the current screen can end its work, then asks
 * the communication manager to disconnect. ResetScreens marshals onto the UI thread to restore the
 * screens and the disconnected menu state.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.ScreenManager;
using Welbetor.VZeroSettings.Screens.CalibrationScreen.Views;
using Welbetor.VZeroSettings.Screens.DeviceManageScreen.Views;
using Welbetor.VZeroSettings.Screens.HomeScreen.Views;
using Welbetor.VZeroSettings.Screens.MonitorScreen.Views;
using Welbetor.VZeroSettings.Screens.SaveApplyScreen.Views;
using Welbetor.VZeroSettings.Screens.SelfCheckScreen.Views;
using Welbetor.VZeroSettings.Screens.SettingsScreen.Views;

namespace Welbetor.VZeroSettings.MainWindow
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// 左端メニューで画面を切り替え、接続ダイアログから機器に接続する。
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 画面
        /// <summary>
        /// Each screen is created once and reused on every menu switch, not rebuilt.
        /// </summary>
        private readonly HomeScreen mHomeScreen = new HomeScreen();
        private readonly SettingsScreen mSettingsScreen = new SettingsScreen();
        private readonly MonitorScreen mMonitorScreen = new MonitorScreen();
        private readonly CalibrationScreen mCalibrationScreen = new CalibrationScreen();
        private readonly SelfCheckScreen mSelfCheckScreen = new SelfCheckScreen();
        private readonly DeviceManageScreen mDeviceManageScreen = new DeviceManageScreen();
        private readonly SaveApplyScreen mSaveApplyScreen = new SaveApplyScreen();
        #endregion

        /// <summary> メニューと画面の対応 </summary>
        private readonly Dictionary<object, IScreen> mMenuScreens;
        /// <summary> 表示中の画面 </summary>
        private IScreen mCurrentScreen;
        /// <summary> 機器に接続中かどうか </summary>
        private bool mIsConnected;

        public MainWindow()
        {
            InitializeComponent();
            Title = Const.ApplicationName;
            // スプラッシュではなくこのウィンドウをダイアログのオーナーにする
            Application.Current.MainWindow = this;

            // The keys are the menu controls themselves, so Menu_Click looks up the screen by its
            // sender. A menu item missing from this map would throw KeyNotFoundException there.
            mMenuScreens = new Dictionary<object, IScreen>()
            {
                { uiHomeMenu, mHomeScreen },
                { uiSettingsMenu, mSettingsScreen },
                { uiMonitorMenu, mMonitorScreen },
                { uiCalibrationMenu, mCalibrationScreen },
                { uiSelfCheckMenu, mSelfCheckScreen },
                { uiDeviceManageMenu, mDeviceManageScreen },
                { uiSaveApplyMenu, mSaveApplyScreen },
            };

            // mCurrentScreen is still null at start-up, so nothing is hidden before the home
            // screen is shown.
            ShowScreen(mHomeScreen);
        }

        #region 公開メソッド

        /// <summary>
        /// 起動時に指定された設定ファイルを、接続してから機器に適用する
        /// </summary>
        /// <param name="path">設定ファイル</param>
        public async void StartWithFile(string path)
        {
            // The file is applied only after a successful connection. If the dialog is cancelled
            // or the connection fails, the path is ignored.
            if (await ConnectAsync())
            {
                ShowScreen(mSaveApplyScreen);
                mSaveApplyScreen.SaveApplyView.ApplyFile(path);
            }
        }

        /// <summary>
        /// ホーム画面を表示する
        /// </summary>
        public void ShowHomeScreen()
        {
            // Dispatcher.Invoke lets callers on other threads switch screens. On the UI thread it
            // runs the action directly.
            Dispatcher.Invoke(() => ShowScreen(mHomeScreen));
        }

        /// <summary>
        /// 設定ダイアログから適用した場合、セッティング画面を機器の設定で読み直す
        /// (次の適用がセッティング画面の値を機器の値として比較するため、表示中でなくても更新する)
        /// </summary>
        /// <param name="isNeedSettingScreenUpdate">セッティング画面更新要否</param>
        public void UpdateSource(bool isNeedSettingScreenUpdate)
        {
            if (isNeedSettingScreenUpdate)
            {
                mSettingsScreen.SetSettings(Framework.Instance.SettingsManager.DeviceSettings);
                mSettingsScreen.Show();
            }
        }

        /// <summary>
        /// 左端メニューの有効無効を切り替える
        /// </summary>
        /// <param name="isEnable">true:有効、false:無効</param>
        public void ChangeLeftMenuEnable(bool isEnable)
        {
            uiLeftMenu.IsEnabled = isEnable;
        }

        /// <summary>
        /// 切断時に各画面を初期状態に戻し、ホーム画面を表示する (別スレッドからも呼ばれる)
        /// </summary>
        public void ResetScreens()
        {
            // Runs synchronously on the UI thread, so a worker-thread caller returns only after
            // the screens have been reset.
            Dispatcher.Invoke(() =>
            {
                SetConnected(false);
                mMonitorScreen.Reset();
                mCalibrationScreen.Reset();
                ShowScreen(mHomeScreen);
            });
        }

        /// <summary>
        /// セッティング画面Field値と値Dicoの取得
        /// </summary>
        public Dictionary<string, string> GetSettingsScreenFieldValueDic()
        {
            return mSettingsScreen.GetFieldValueDic();
        }

        /// <summary>
        /// 各画面の言語を切り替える
        /// </summary>
        public void ChangeLanguage()
        {
            // Only the seven screens in the menu map receive the culture. It is read from
            // CurrentUICulture, so the caller must set that first.
            foreach (var screen in mMenuScreens.Values)
            {
                screen.ChangeLanguage(CultureInfo.CurrentUICulture);
            }
        }
        #endregion

        #region 内部処理

        /// <summary>
        /// 表示中の画面を隠し、指定した画面を表示する
        /// </summary>
        private void ShowScreen(IScreen screen)
        {
            // 先に差し替えてから隠すので、Hide中の切断で呼び直されても同じ画面を二度隠さない
            var previous = mCurrentScreen;
            mCurrentScreen = screen;
            previous?.Hide();
            // Hide中の切断(校正のテストモード解除等)でホーム画面に切り替わった場合は、それに従う
            if (mCurrentScreen != screen)
            {
                // Example: hiding the calibration screen disconnects, ResetScreens sets
                // mCurrentScreen to the home screen, and this call returns without showing the
                // screen it was asked for.
                return;
            }

            uiContent.Content = screen;
            screen.Show();
        }

        private void SetConnected(bool isConnected)
        {
            mIsConnected = isConnected;
            // ホーム以外の画面は接続中だけ選べる
            uiDeviceMenu.IsEnabled = isConnected;
        }

        /// <summary>
        /// 接続ダイアログで選んだ機器に接続し、成功したらセッティング画面を表示する
        /// </summary>
        /// <returns>接続できた場合true</returns>
        private async Task<bool> ConnectAsync()
        {
            // The dialog is told whether a connection is open. Cancelling it returns false and
            // leaves any existing connection untouched.
            var dialog = new ConnectDialog(mIsConnected) { Owner = this };
            if (dialog.ShowDialog() != true)
            {
                return false;
            }

            // An existing connection is closed only after the user confirms, and before the new
            // parameters overwrite the old ones.
            if (mIsConnected)
            {
                Disconnect();
            }

            var settingsManager = Framework.Instance.SettingsManager;
            // Connect takes no arguments, so the chosen parameters are stored on the shared
            // SettingsManager before it runs.
            settingsManager.ConnectionMethod = dialog.ConnectionMethod;
            settingsManager.IP = dialog.IP;
            settingsManager.DeviceName = dialog.DeviceName;
            settingsManager.UserID = dialog.ID;
            settingsManager.Password = dialog.Password;

            // 進捗ダイアログはディスパッチャ経由で表示されるので、接続はUIスレッド外で行う
            var communicationManager = Framework.Instance.CommunicationManager;
            // The await resumes on the UI thread, so the error box and screen updates below run
            // there.
            if (!await Task.Run(() => communicationManager.Connect()))
            {
                // 失敗しても開いたままの回線(COMポート・ソケット)を閉じる
                communicationManager.Disconnect(true);
                // An empty reason shows no error box, so such a failure returns false silently.
                if (!string.IsNullOrEmpty(communicationManager.ConnectionFailedReason))
                {
                    Util.ShowError(communicationManager.ConnectionFailedReason);
                }
                return false;
            }

            // The device menu is enabled before the settings screen is shown with the freshly read
            // device settings.
            SetConnected(true);
            mSettingsScreen.SetSettings(settingsManager.DeviceSettings);
            ShowScreen(mSettingsScreen);
            return true;
        }

        /// <summary>
        /// 表示中の画面(モニタ・校正のテストモード等)を終えてから切断する (切断通知でResetScreensが呼ばれる)
        /// </summary>
        private void Disconnect()
        {
            // Switching to home first makes the current screen's Hide run while the line is still
            // open.
            ShowScreen(mHomeScreen);
            Framework.Instance.CommunicationManager.Disconnect();
        }
        #endregion

        #region イベント

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            ShowScreen(mMenuScreens[sender]);
        }

        /// <summary>
        /// This is async void because it is an event handler; the connection result is not needed
        /// here.
        /// </summary>
        private async void ConnectMenu_Click(object sender, RoutedEventArgs e)
        {
            await ConnectAsync();
        }

        private void DisconnectMenu_Click(object sender, RoutedEventArgs e)
        {
            Disconnect();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The window size is truncated to whole units and passed to the monitor screen even
            // when that screen is not displayed.
            mMonitorScreen.ForceSizeChanged(new System.Drawing.Size((int)e.NewSize.Width, (int)e.NewSize.Height));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // 校正のテストモードを解除し、切断してから、言語などのツール設定を保存して終了する
            Framework.Instance.TaskManager.Calibrator.ChangeTestMode(false, true);
            // 接続中ならモニタ等を終えてからログアウトして回線を閉じる
            if (mIsConnected)
            {
                Disconnect();
            }
            Framework.Instance.SettingsManager.ToolSettings.Save();
            Framework.Instance.FinishApplication();
        }
        #endregion
    }
}
