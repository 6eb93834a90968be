/*
 * Defines the tool's persisted settings as one XML document with General, LogSettings,
 * ComRecoverySettings and Tuning sections, alongside a type holding serial-port parameters.
 * TryLoad and TrySave read and write it as UTF-16 through XmlSerializer. The serializer builds
 * each section with its constructor first, so defaults hold for any element the file leaves out.
 * Save targets the temp folder and shows an error when TrySave fails. TrySave stamps the running
 * app version into General before writing.
 */
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.CommunicationManager;
using Welbetor.VZeroSettings.Managers.LogManager;
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Welbetor.VZeroSettings.Managers.SettingsManager
{
    [Serializable]
    public class ToolSettings
    {
        /// <summary>
        /// Every section is created here, so a new ToolSettings can be saved or filled in without
        /// null checks.
        /// </summary>
        public ToolSettings()
        {
            ToolSettingsGeneral = new ToolSettingsGeneral();
            LogSettings = new LogSettings();
            ComRecoverySettings = new ComRecoverySettings();
            Tuning = new Tuning();
        }

        [XmlElement("General")]
        public ToolSettingsGeneral ToolSettingsGeneral { get; set; }

        [XmlElement]
        public LogSettings LogSettings { get; set; }

        [XmlElement]
        public ComRecoverySettings ComRecoverySettings { get; set; }

        [XmlElement]
        public Tuning Tuning { get; set; }

        public static bool TryLoad(string path, out ToolSettings settings)
        {
            // Any exception leaves settings null and returns false, and the caller chooses the
            // fallback.
            settings = null;
            try
            {
                var serializer = new XmlSerializer(typeof(ToolSettings));
                using (var sr = new System.IO.StreamReader(path, new UnicodeEncoding()))
                {
                    settings = (ToolSettings)serializer.Deserialize(sr);
                    return true;
                }
            }
            catch (Exception) { }

            return false;
        }

        public void Save()
        {
            // The file name comes from SettingsManager.Const.Path and sits in the folder
            // Util.GetTempPath returns, the same folder LogManager writes com.log and config.log
            // to.
            var settingPath = Path.Combine(Util.GetTempPath(), SettingsManager.Const.Path.FileName);
            if (this.TrySave(settingPath) == false)
                Util.ShowError(Framework.GetString("Error.ToolSettingsFileSaveFailed"));
        }

        public bool TrySave(string path)
        {
            try
            {
                // The saved file records the version of the running app, not the version it was
                // loaded with.
                ToolSettingsGeneral.ToolVerson = Commons.Const.APP_VERSION;

                var serializer = new XmlSerializer(typeof(ToolSettings));
                // Passing false for append replaces any existing file instead of extending it. A
                // failed write ends in the catch and returns false.
                using (var writer = new System.IO.StreamWriter(path, false, new UnicodeEncoding()))
                { serializer.Serialize(writer, this); }
                return true;
            }
            catch (Exception) { }

            return false;
        }
    }

    /// <summary>
    /// ToolVerson starts at the R1.01.01 constant and is replaced with APP_VERSION on each TrySave.
    /// </summary>
    public class ToolSettingsGeneral
    {
        public ToolSettingsGeneral()
        {
            ToolVerson = Const.Default.ToolVersion;
            Language = Const.Default.Language;
            Theme = Const.Default.Theme;
        }

        [XmlElement]
        public string ToolVerson { get; set; }

        [XmlElement]
        public string Language { get; set; }

        /// <summary>
        /// XmlIgnore keeps Theme out of the file, so it is never saved and after TryLoad it always
        /// holds the constructor default "Light".
        /// </summary>
        [XmlIgnore]
        public string Theme { get; set; }

        public class Const
        {
            public class Default
            {
                public const string ToolVersion = "R1.01.01";
                public const string Language = "";
                public const string Theme = "Light";
            }
        }
    }

    public class Tuning
    {
        /// <summary>
        /// Each value starts from Tuning.Const.Default. Units are mixed: milliseconds for
        /// UpdateDiagnosisInterval, CalibrationStartDelay and CalibrationTimeout, seconds for
        /// RestartDelay, ResetDelay, ResetInterval and CalibrationProcDelay.
        /// </summary>
        public Tuning()
        {
            UpdateDiagnosisInterval = Const.Default.UpdateDiagnosisInterval;
            RestartDelay = Const.Default.RestartDelay;
            CalibrationStartDelay = Const.Default.CalibrationStartDelay;
            CalibrationTimeout = Const.Default.CalibrationTimeout;
            UDPRecvPort = Const.Default.UDPRecvPort;
            UDPSendPort = Const.Default.UDPSendPort;
            ResetDelay = Const.Default.ResetDelay;
            ResetInterval = Const.Default.ResetInterval;
            CalibrationProcDelay= Const.Default.CalibrationProcDelay;
        }

        /// <summary>
        /// ゼロ校正調整画面で使用する機器診断情報の更新周期[ms]
        /// </summary>
        [XmlElement]
        public int UpdateDiagnosisInterval { get; set; }

        /// <summary>
        /// 校正設定変更時の再起動待ち間隔[s]
        /// </summary>
        [XmlElement]
        public int RestartDelay { get; set; }

        /// <summary>
        /// 校正開始時の校正前情報取得を待つ間隔[ms]
        /// </summary>
        [XmlElement]
        public int CalibrationStartDelay { get; set; }

        /// <summary>
        /// 校正実行コマンド発行後の校正完了待ち時間[ms](エラーと判定するまでの時間)
        /// </summary>
        [XmlElement]
        public int CalibrationTimeout { get; set; }

        /// <summary>
        /// UDP送信ポート
        /// </summary>
        [XmlElement]
        public int UDPSendPort { get; set; }

        /// <summary>
        /// UDP受信ポート
        /// </summary>
        [XmlElement]
        public int UDPRecvPort { get; set; }

        /// <summary>
        /// 校正履歴リセット処理待ち時間[秒](機器リセット後、リセット完了するまでの時間。)
        /// </summary>
        [XmlElement]
        public int ResetDelay { get; set; }
        /// <summary>
        /// 校正履歴リセット処理間隔(通信確立チェック)[秒]
        /// </summary>
        [XmlElement]
        public int ResetInterval { get; set; }

        /// <summary>
        /// 校正プロセスデータ取得完了待ち時間[秒]
        /// </summary>
        [XmlElement]
        public int CalibrationProcDelay { get; set; }

        /// <summary>
        /// Defaults include a 10 ms diagnosis refresh, a 30000 ms (30 s) calibration timeout, and a
        /// 60 s reset wait checked every 10 s.
        /// </summary>
        public class Const
        {
            public class Default
            {
                /// <summary>
                /// ゼロ校正調整画面で使用する機器診断情報の更新周期[ms]
                /// </summary>
                public const int UpdateDiagnosisInterval = 10;

                /// <summary>
                /// 校正設定変更時の再起動待ち間隔[s]
                /// </summary>
                public const int RestartDelay = 5;

                /// <summary>
                /// 校正開始時の校正前情報取得を待つ間隔[ms]
                /// </summary>
                public const int CalibrationStartDelay = 100;

                /// <summary>
                /// 校正実行コマンド発行後の校正完了待ち時間[ms](エラーと判定するまでの時間)
                /// </summary>
                public const int CalibrationTimeout = 30000;

                /// <summary>
                /// UDP送信ポート(ファーム更新イベント開始)
                /// </summary>
                public const int UDPSendPort = 34594;

                /// <summary>
                /// UDP受信ポート(ファーム更新イベント終了)
                /// </summary>
                public const int UDPRecvPort = 34595;

                /// <summary>
                /// 校正履歴リセット処理待ち時間[秒]
                /// </summary>
                public const int ResetDelay = 60;
                /// <summary>
                /// 校正履歴リセット処理間隔(通信確立チェック)[秒]
                /// </summary>
                public const int ResetInterval = 10;

                /// <summary>
                /// 校正プロセスデータ取得完了待ち時間[秒]
                /// </summary>
                public const int CalibrationProcDelay = 5;
            }
        }
    }

    /// <summary>
    /// Holds serial-port parameters defaulting to COM1, 38400 baud, 8 data bits, EVEN parity and
    /// one stop bit, with Serial starting empty.
    /// </summary>
    public class USB
    {
        public USB()
        {
            Com = Const.Default.DeviceName;
            Address = Const.Default.Address;
            BaudRate = Const.Default.BaudRate;
            DataLength = Const.Default.DataLength;
            Parity = Const.Default.Parity;
            StopBits = Const.Default.StopBits;
            Serial = string.Empty;
        }

        [XmlElement]
        public string Com { get; set; }

        [XmlElement]
        public int Address { get; set; }

        [XmlElement]
        public int BaudRate { get; set; }

        [XmlElement]
        public int DataLength { get; set; }

        /// <summary>
        /// Parity is kept as text, such as "EVEN", rather than as an enum.
        /// </summary>
        [XmlElement]
        public string Parity { get; set; }

        /// <summary>
        /// A double lets StopBits hold fractional counts such as 1.5.
        /// </summary>
        [XmlElement]
        public double StopBits { get; set; }

        [XmlElement]
        public string Serial { get; set; }

        public class Const
        {
            public class Default
            {
                public const string DeviceName = "COM1";
                public const int Address = 1;
                public const int BaudRate = 38400;
                public const int DataLength = 8;
                public const string Parity = "EVEN";
                public const double StopBits = 1;
            }
        }
    }
}
