/*
 * Tab content for updating the device firmware. RefreshState shows the current firmware version
 * and enables the browse button unless the connection is Ethernet without the firmware-update
 * setting turned on. The browse button lets the user pick a file, checks it with FirmValidation,
 * asks for confirmation and runs UpdateFirmWare on a worker thread. Once the update has run or
 * failed, it disconnects and returns to the home screen.
 */
using System;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Welbetor.VZeroSettings.Managers.ScreenManager;
using Welbetor.VZeroSettings.Commons;
using MessageBox = System.Windows.MessageBox;


namespace Welbetor.VZeroSettings.Screens.DeviceManageScreen.Views
{
    public partial class UpdateFirmControl : UserControl
    {
        public string TitleGuide { get; set; }
        public string TabHeader { get; set; }
        /// <summary>
        /// Formatted from the communication manager's current firmware version on each read, so
        /// RefreshState picks up a new version.
        /// </summary>
        public string Version
        {
            get
            {
                return string.Format(Framework.GetString("UpdateFirmControl.Version"), Framework.Instance.CommunicationManager.FirmwareVersion);
            }
        }

        public UpdateFirmControl()
        {
            InitializeComponent();
            DataContext = this;

            TitleGuide = Framework.GetString("UpdateFirmControl.TitleGuide");
            TabHeader = Framework.GetString("UpdateFirmControl.TabHeader");
            uiFirmwareVersion.Text = Version;
            uiBrowse.IsEnabled = true;
        }
			
        // ファームアップデートページの更新ボタンに有効状態を更新する
        public void RefreshState()
        {
            uiFirmwareVersion.Text = Version;

            // Starts enabled; only the Ethernet branch below can turn it off, so USB or any other
            // connection method keeps the button enabled.
            bool enabled = true;
            
            Managers.SettingsManager.SettingsManager settingManager = Framework.Instance.SettingsManager;
            Managers.CommunicationManager.CommunicationManager comm = Framework.Instance.CommunicationManager;

            // 接続方法がEthernetの場合は　EthernetFirmUpdate = 0 の時は　ファームアップデート機能を無効化 
            if (settingManager.ConnectionMethod.Equals(Const.ConnectionMethodEther))
            {
                Managers.SettingsManager.Settings setting = new Managers.SettingsManager.Settings();

                // The button stays enabled only if the setting exists, parses as an integer and is
                // not zero: "1" enables it, while "0", a non-numeric value such as "on" or a
                // missing setting disables it.
                if (settingManager.GetSettings(comm.GetID("Settings.Communication.EthernetFirmUpdate"), out setting))
                {
                    int val = 0;

                    if (int.TryParse(setting.Value, out val) == false)
                    {
                        enabled = false;
                    }
                    // Ethernetかつ構成情報で有効化されていない場合はボタン無効
                    else if (val == 0) 
                    {
                        enabled = false;
                    } 
                }
                else
                {
                    enabled = false;
                }
            }

            uiBrowse.IsEnabled = enabled;
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            var sm = Framework.Instance.ScreenManager;
            
            // ファイル選択ダイアログを作成
            var dialog = new Microsoft.Win32.OpenFileDialog();

            // 表示言語によってFilter文字列を変える
            string filter = null;
            // The filter text follows the tool's display language, and any language other than
            // Japanese gets the English filter.
            if (Framework.Instance.SettingsManager.ToolSettings.ToolSettingsGeneral.Language == Const.CultureJP)
            {
                filter = "ファームウェアファイル(*.vzfm)|*.vzfm|すべてのファイル(*.*)|*.*" ;
            }
            else
            {                
                filter = "Firmware file(*.vzfm)|*.vzfm|All files(*.*)|*.*" ;
            }
            dialog.Filter = filter;
            dialog.FilterIndex = 0;
           
            // Returns only on an explicit false from the dialog.
            if (dialog.ShowDialog() == false)
            {
                return;
            }
            string path = dialog.FileName; // firm full path.

            // A rejected file stops here without disconnecting.
            if (FirmValidation(path) == false)
            {
                Util.ShowError(Framework.GetString("UpdateFirmControl.Error.InvalidFirmFile"));
                return;
            }

            try
            {
                // メッセージの作成
                var message = Framework.GetString("UpdateFirmControl.Message.ExecutionConfirmation");
                // 表示する
                if (ScreenManager.ShowMessageDialog(MessageBoxButton.OKCancel, message, MessageBoxImage.None) == MessageBoxResult.Cancel)
                {
                    // Returning here leaves the connection open and skips the disconnect below.
                    return;
                }

                var cm = Framework.Instance.CommunicationManager;
                // UpdateFirmWare runs on a worker thread; on failure the progress dialog is
                // aborted and a combined failure and disconnect message is shown from inside the
                // task.
                await Task.Run(() =>
                {
                    if (!cm.UpdateFirmWare(path))
                    {
                        ScreenManager.AbortProgressDialog();

                        message = Framework.GetString("UpdateFirmControl.Message.Failure");
                        message += Environment.NewLine;
                        message += Framework.GetString("UpdateFirmControl.Message.Disconnect");
                        message += Framework.GetString("UpdateFirmControl.Message.DisconnectAfter");

                        ScreenManager.ShowMessageDialog(MessageBoxButton.OK, message, MessageBoxImage.Error);
                    }
                });
            }
            catch (Exception ex)
            {
                // An exception from the dialog or the update task is logged, the progress dialog
                // aborted and a generic failure shown; execution then falls through to the
                // disconnect.
                Framework.Instance.LogManager.DebugLog(ex.Message);
                ScreenManager.AbortProgressDialog();
                Util.ShowError(Framework.GetString("UpdateFirmControl.Error.UpdateFailed"));
            }
            
            e.Handled = true;          

            // 切断してからHome画面に戻る
            Framework.Instance.CommunicationManager.Disconnect(true);
            // Both a finished and a failed update end with a disconnect and the home screen.
            sm.ShowHomeScreen();
        }

        private bool FirmValidation( string path)
        {
            try
            {
                // Any file whose extension is .srec, compared ignoring case, is rejected before it
                // is read.
                if( string.Compare(Path.GetExtension(path), ".srec", true) == 0 ) {  // if identical.  ".vzfm" and ".srec" 
                    return false;
                }
                using (StreamReader sr = new StreamReader(path))
                {
                    string line = sr.ReadLine();
                    sr.Close();

                    // Only the first line is checked: it is passed through Encrypt.DecStr twice,
                    // and the file is accepted only if the result starts with "S0".
                    if (Encrypt.DecStr(Encrypt.DecStr(line)).StartsWith("S0"))
					{
                        return true;
					}
                    return false;
                }
            } catch {
                // Any exception, such as a missing file or a decode failure, makes the file
                // invalid.
                return false;
            }
        }
    }
}
