/*
 * A WPF user control that saves the current device settings to a .vza file and loads such a file
 * so its settings can be applied. Saving asks for a path in a save dialog, with a default name
 * built from the application name and the device tag, and hands the path to
 * DeviceSettings.TrySave. Loading asks for a file in an open dialog and passes its path to the
 * public ApplyFile. ApplyFile loads the file into the SettingsManager, checks the unit type, and
 * then opens the settings dialog. Both file dialogs share the filter from GetFilterString and
 * start in the folder from Util.GetUserPath.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.SettingsManager;

namespace Welbetor.VZeroSettings.Screens.SaveApplyScreen.Views
{
    /// <summary>
    /// SaveApplyControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SaveApplyControl : UserControl
    {
        public SaveApplyControl()
        {
            InitializeComponent();
        }

        #region Action
        /// <summary>
        /// Picks the filter by the tool language: Japanese text when it equals Const.CultureJP,
        /// English for any other value. Both versions list the .vza filter first and all files
        /// second.
        /// </summary>
        private string GetFilterString()
        {
            string filterString;

            if (Framework.Instance.SettingsManager.ToolSettings.ToolSettingsGeneral.Language == Const.CultureJP)
            {
                filterString = "設定ファイル(*.vza)|*.vza|すべてのファイル(*.*)|*.*";
            }
            else
            { 
                filterString = "Settings file(*.vza)|*.vza|All files(*.*)|*.*";
            }

            return filterString;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var tag = Framework.Instance.SettingsManager.GetVenusZeroTagLocal();
            // The device tag becomes part of the default file name, e.g.
            // "<ApplicationName>_<tag>.vza", so it is passed through Util.ReplaceSafeCharacter
            // first.
            tag = Util.ReplaceSafeCharacter(tag);
            var fileName = string.Format("{0}_{1}.vza", Const.ApplicationName, tag);
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = GetFilterString(),
                FileName = fileName,
                InitialDirectory = Util.GetUserPath()
            };
            // ShowDialog returns a nullable bool, and only true, a confirmed path, leads to a
            // save. Cancelling or closing the dialog does nothing.
            var cmd = saveFileDialog.ShowDialog();
            if (cmd == true)
            {
                // A failed save (TrySave returns false) is reported as a message instead of leaving
                // the handler with an exception.
                try
                {
                    // The save writes DeviceSettings, not the FileDeviceSettings that ApplyFile
                    // checks after loading a file.
                    if (!Framework.Instance.SettingsManager.DeviceSettings.TrySave(saveFileDialog.FileName))
                    {
                        Util.ShowError(Framework.GetString("SaveApplyControl.Message.SaveFailure"));
                    }
                }
                catch (Exception ex)
                {
                    // An exception is shown with its own message text, unlike the localized
                    // message used when TrySave returns false.
                    Util.ShowError(ex.Message);
                }
            }
        }

        private void SelectFileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = GetFilterString();
            openFileDialog.FilterIndex = 0;
            openFileDialog.InitialDirectory = Util.GetUserPath();
            var cmd = openFileDialog.ShowDialog();

            // Only a confirmed selection reaches ApplyFile, so a cancelled dialog loads nothing.
            if (cmd == true)
            {
                string filePath = openFileDialog.FileName;
                ApplyFile(filePath);
            }
        }

        /// <summary>
        /// 設定ファイルを読み込み、機器に適用する設定ダイアログを表示する (起動時のファイル指定からも呼ばれる)
        /// </summary>
        /// <param name="filePath">設定ファイル</param>
        public void ApplyFile(string filePath)
        {
            // A file that is not a settings file, or holds an ID unknown to Address.yvas, opens no dialog.
            if (!Framework.Instance.SettingsManager.LoadSettingsFromFile(filePath))
            {
                Util.ShowError(Framework.GetString("SaveApplyControl.Message.LoadFailure"));
                return;
            }
            // A file that contains an F unit is refused when Framework reports that F units cannot
            // be used. The check reads FileDeviceSettings only after the load has succeeded.
            if (!Framework.Instance.CanUseFUnit() && SettingsManager.IsContainFUnit(Framework.Instance.SettingsManager.FileDeviceSettings))
            {
                Util.ShowError(Framework.GetString("Common.Message.InvalidUnitType"));
                return;
            }
            // show dialog
            var objSettingDialog = new SettingsScreen.Views.SettingDialog { Owner = Application.Current.MainWindow };

            // The dialog is modal and owned by the main window, so ApplyFile returns only after it
            // closes. No path or settings object is passed to it.
            objSettingDialog.ShowDialog();
        }
        #endregion Action
    }
}
