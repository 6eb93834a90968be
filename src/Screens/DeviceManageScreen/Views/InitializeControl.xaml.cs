/*
 * Tab content for factory initialization of the connected device. After an OK in a confirmation
 * dialog showing the serial number and tag, it runs InitializeFactory on a worker thread. It then
 * writes the WDT_TEST register over USB when the default credentials are accepted, and finally
 * disconnects and returns to the home screen.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.ScreenManager;

namespace Welbetor.VZeroSettings.Screens.DeviceManageScreen.Views
{
    public partial class InitializeControl : UserControl
    {
        public string TitleGuide { get; set; }
        public string TabHeader { get; set; }

        public InitializeControl()
        {
            InitializeComponent();
            DataContext = this;

            TitleGuide = Framework.GetString("InitializeControl.TitleGuide");
            TabHeader = Framework.GetString("InitializeControl.TabHeader");
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            var sm = Framework.Instance.ScreenManager;

            string message = Framework.GetString("InitializeControl.Message.ExecutionConfirmation");
            message += Environment.NewLine;
            message += "S/N       " + Framework.Instance.SettingsManager.DeviceSettings.SerialNumber + Environment.NewLine;
            // If no VZ_TAG setting is found the null-conditional gives null, which string
            // concatenation turns into an empty tag.
            message += "Tag       " + Framework.Instance.SettingsManager.FindSettingByIDLocal("VZ_TAG")?.Value + Environment.NewLine;

            var dialog = new VZDialog
            {
                Message = message,
                Button = MessageBoxButton.OKCancel,
                BoxImage = MessageBoxImage.Warning,
                Owner = ScreenManager.MainWindow,
                OKButtonLabel = Framework.GetString("InitializeControl.ButtonText"),
                Height = 200,
            };
            var res = MessageBoxResult.None;

            // The dialog is shown through the application dispatcher and its result copied out, so
            // res holds the choice once Invoke returns.
            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
            {
                dialog.ShowVZDialog();
                res = dialog.Result;
            });

            // Only OK proceeds; any other result returns here.
            if (!res.Equals(MessageBoxResult.OK))
            {
                return;
            }

            await Task.Run(() =>
            {

                // A failed InitializeFactory only shows the error; the steps below still run.
                if (!Framework.Instance.CommunicationManager.InitializeFactory())
                {
                    ShowInitializeError();
                }
            });

            e.Handled = true;

            // WDTをTestmodeにして保存する
            if (Framework.Instance.SettingsManager.ConnectionMethod.Equals(Const.ConnectionMethodUSB) == true
                && Framework.Instance.CommunicationManager.Collate(Const.DefaultIdAndPass, Const.DefaultIdAndPass) == true)
            {
                // Runs only when the connection is USB and Collate with the default ID and
                // password succeeds.
                if (Framework.Instance.CommunicationManager.ParseAndWriteRegister("WDT_TEST", (byte)2) == false)
                {
                    ShowInitializeError();
                }
            }

            // 切断してからHome画面に戻る
            Framework.Instance.CommunicationManager.Disconnect(true);
            // Reached on both success and failure past the confirmation, so the user ends at the
            // home screen disconnected.
            sm.ShowHomeScreen();
        }

        private void ShowInitializeError()
        {
            // メッセージの作成
            string message = Framework.GetString("InitializeControl.Message.Failure");
            // エラーメッセージを表示する
            ScreenManager.ShowMessageDialog(MessageBoxButton.OK, message, MessageBoxImage.Error);
        }
    }
}
