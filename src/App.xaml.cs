/*
 * Runs the WPF application as a single instance and manages its language-dependent resources.
 * OnStartup claims a named mutex and stops with a message if another instance holds it. It then
 * runs the splash window and, if the first argument names an existing file, opens that file in the
 * main window. Initialize merges the string and image dictionaries before starting the Framework
 * singleton. OnExit releases the mutex that OnStartup stored in Util.Mutex.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.ScreenManager;
using Welbetor.VZeroSettings.MainWindow;

namespace Welbetor.VZeroSettings
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        private const string STRINGS_CULTURE_PATH = "Strings_{0}.xaml";
        private const string IMAGES_PATH = "/Resources/Images.xaml";
        private ResourceDictionary mStringsResource;
        private ResourceDictionary mImagesResource;
        private string mCultureName;

        public App()
        {
            mCultureName = null; // OSの言語での初期化に任せる（日本語以外なら英語）
        }

        /// <summary>
        /// The string resources are merged before Framework.Instance.Initialize runs, so setup code
        /// can already look up text.
        /// </summary>
        public bool Initialize()
        {
            UpdateStringResource(mCultureName);
            mImagesResource = new ResourceDictionary();
            mImagesResource.Source = new Uri(IMAGES_PATH, UriKind.Relative);
            Resources.MergedDictionaries.Add(mImagesResource);
            if (Framework.Instance.Initialize() == false)
                return false;
            return true;
        }

        public void UpdateStringResource(string name = null)
        {
            try
            {
                // With no name, only the resource file is chosen from the OS language and the
                // thread cultures are left alone. GetCultureInfo throws for an unknown name, and
                // the catch below handles that.
                if (string.IsNullOrEmpty(name))
                {
                    name = Const.CultureUS;
                    if (Util.IsJapaneseOS())
                        name = Const.CultureJP;
                }
                else
                {
                    var culture = CultureInfo.GetCultureInfo(name);
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = culture;
                    CultureInfo.DefaultThreadCurrentCulture = culture;
                    CultureInfo.DefaultThreadCurrentUICulture = culture;
                }
                // Removing the old dictionary stops the previous language from answering lookups
                // for keys that the new file lacks.
                if (mStringsResource != null)
                {
                    this.Resources.MergedDictionaries.Remove(mStringsResource); 
                }
                UpdateFontResource(name);
                mStringsResource = new ResourceDictionary();
                // For example, the name en-US becomes Strings_en_US.xaml.
                name = name.Replace('-', '_');
                mStringsResource.Source = new Uri(string.Format(STRINGS_CULTURE_PATH, name), UriKind.Relative);
                this.Resources.MergedDictionaries.Add(mStringsResource);
            }
            catch (Exception e)
            {
                Util.ShowError(string.Format("言語切り替え失敗\n再インストールしてください。\n\n{0}", e.Message));
            }
        }

        /// <summary>
        /// Only a name equal to Const.CultureUS gets Segoe UI; every other name, including null,
        /// gets Yu Gothic Medium. It receives the name before hyphens are replaced.
        /// </summary>
        private void UpdateFontResource(string name = null)
        {
            if (name == Const.CultureUS)
            {
                Application.Current.Resources["VZConfigFont"] = new FontFamily("Segoe UI");
            }
            else
            {
                Application.Current.Resources["VZConfigFont"] = new FontFamily("Yu Gothic Medium");
            }
        }
     
        protected override void OnStartup(StartupEventArgs e)
        {
            var createdNew = false;
            try
            {
                // The mutex is created unowned, and WaitOne with a zero timeout tries to take it
                // without blocking.
                Util.Mutex = new Mutex(false, Const.UNIQUE_NAME);
                try
                {
                    createdNew = Util.Mutex.WaitOne(0, false);
                }
                catch (AbandonedMutexException)
                {
                    createdNew = true;
                }
                if (!createdNew)
                {
                    var message = string.Format("{0}は既に起動しています。", Const.ApplicationName);
                    if (!Util.IsJapaneseOS())
                        message = string.Format("{0} is already running.", Const.ApplicationName);
                    Util.ShowWindowsErrorDialog(message, MessageBoxImage.Stop);
                    // This process never owned the mutex, so the handle is only closed, and
                    // clearing it makes OnExit skip the release.
                    Util.Mutex.Close();
                    Util.Mutex = null;
                    Shutdown(-1);
                    return;
                }
                if (SplashWindow.Execute() == false)
                {
                    Application.Current.Shutdown();
                    return;
                }
                if (1 <= e.Args.Length)
                {
                    var filePath = e.Args[0];
                    if (File.Exists(filePath))
                        ScreenManager.MainWindow.StartWithFile(filePath);
                }
            }
            catch (Exception ex)
            {
                // ReleaseMutex throws on a mutex that this thread does not own, so it is called
                // only after ownership was taken.
                if (createdNew)
                    Util.Mutex.ReleaseMutex();
                // Cleared, so OnExit does not release the closed mutex again.
                Util.Mutex.Close();
                Util.Mutex = null;
                // A failed start is shown and ends the program instead of leaving it half started.
                Util.ShowWindowsErrorDialog(ex.Message, MessageBoxImage.Stop);
                Shutdown(-1);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Util.Mutex is null after the second-instance or failed-start paths, so both calls
            // are skipped there.
            Util.Mutex?.ReleaseMutex();
            Util.Mutex?.Close();
            base.OnExit(e);
        }
    }
}
