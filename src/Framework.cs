/*
 * Holds the application's managers in one lazily created instance and starts them in a fixed
 * order. Initialize loads settings and logging, then applies the stored language. It stops if the
 * communication layer has no address definition; otherwise it creates the screen and task
 * managers, listens for disconnects and shows the main window. ChangeLanguage updates App's string
 * resources, stores the culture and raises the static LanguageChanged event.
 */
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.CommunicationManager;
using Welbetor.VZeroSettings.Managers.LogManager;
using Welbetor.VZeroSettings.Managers.ScreenManager;
using Welbetor.VZeroSettings.Managers.SettingsManager;
using Welbetor.VZeroSettings.Managers.TaskManager;

namespace Welbetor.VZeroSettings
{
    public class Framework
    {
        private static Framework mInstance;
        /// <summary>
        /// The outer null test skips the lock once the instance exists; the inner test stops two
        /// threads that both saw null from each creating a Framework.
        /// </summary>
        public static Framework Instance
        {
            get
            {
                if (mInstance == null)
                    lock (mSyncRoot)
                        if (mInstance == null)
                            mInstance = new Framework();
                return mInstance;
            }
        }
        public SettingsManager SettingsManager { get; private set; } = null;
        public LogManager LogManager { get; private set; } = null;
        public CommunicationManager CommunicationManager { get; private set; } = null;
        public ScreenManager ScreenManager { get; private set; } = null;
        public TaskManager TaskManager { get; private set; } = null;

        private static object mSyncRoot = new object();

        public static event System.EventHandler<LanguageChangedEventArgs> LanguageChanged;

        /// <summary>
        /// Application.Current must already exist the first time Instance is read, because the
        /// constructor subscribes to its unhandled-exception event.
        /// </summary>
        public Framework()
        {
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
        }

        public bool Initialize()
        {
            if (Directory.Exists(Util.GetTempPath()) == false)
                Directory.CreateDirectory(Util.GetTempPath());
            SettingsManager = new SettingsManager();
            LogManager = new LogManager();
            // The stored language is read from SettingsManager, so SettingsManager is created
            // first. ChangeLanguage uses Instance.SettingsManager, so Initialize must be called on
            // Instance itself.
            ChangeLanguage(SettingsManager.ToolSettings.ToolSettingsGeneral.Language);
            CommunicationManager = new CommunicationManager();
            // A null definition ends setup before the screen and task managers exist, and
            // App.Initialize then returns false.
            if (CommunicationManager.AddressDefinition == null)
            {
                Util.ShowError("アドレス定義ファイルの読込みに失敗したため終了します。");

                return false;
            }
            ScreenManager = new ScreenManager();
            TaskManager = new TaskManager();
            CommunicationManager.DisconnectedEvent += DisconnectedEventHandler;
            ScreenManager.ShowMainWindow();

            return true;
        }

        #region Language

        public bool ChangeLanguage(string cultureName)
        {
            // An empty name is replaced with the OS culture string, so UpdateStringResource always
            // gets a name and also sets the thread cultures.
            if (string.IsNullOrEmpty(cultureName))
            {
                cultureName = Util.GetOsCultureString();
            }
            try
            {
                // The Japanese culture is refused when the device settings, or the file device
                // settings when present, fail the IsContainFUnit check.
                if (cultureName == Const.CultureJP)
                {
                    if (SettingsManager.IsContainFUnit(Instance.SettingsManager.DeviceSettings))
                    {
                        Util.ShowError(GetString("Common.Message.InvalidUnitType"));
                        return false;
                    }
                    if (Instance.SettingsManager.FileDeviceSettings != null && SettingsManager.IsContainFUnit(Instance.SettingsManager.FileDeviceSettings))
                    {
                        Util.ShowError(GetString("Common.Message.InvalidUnitType"));
                        return false;
                    }
                }
                (Application.Current as App)?.UpdateStringResource(cultureName);
                Instance.SettingsManager.ToolSettings.ToolSettingsGeneral.Language = cultureName;
                LanguageChanged?.Invoke(this, new LanguageChangedEventArgs(cultureName));
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static string GetString(string key)
        {
            // Yields null when the key is missing or its resource is not a string.
            return GetResource(key) as string;
        }

        public static object GetResource(string key)
        {
            return Application.Current.Resources[key];
        }

        #endregion Language

        public bool CanUseFUnit()
        {
            return false;
        }

        public void FinishApplication()
        {
            if (CommunicationManager != null)
            {
                CommunicationManager.DisconnectedEvent -= DisconnectedEventHandler;
                CommunicationManager.Dispose();
            }
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message,
                Const.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Stop);
            // Marking the exception handled keeps the application running after the message; only
            // exceptions on the UI dispatcher reach this handler.
            e.Handled = true;
        }

        private void DisconnectedEventHandler(object sender, System.EventArgs e)
        {
            ScreenManager?.ResetScreens();
        }
    }
}
