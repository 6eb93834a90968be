/*
 * Writes communication and configuration entries as comma-separated lines to com.log and
 * config.log in the temp folder. Each write rewrites the file, keeping only its newest lines.
 * ComLog writes straight to com.log unless monitoring is on. Between StartMonitoringLog and
 * StopMonitoringLog, entries are queued in memory and a timer flushes the queue to com.log every
 * MoniterLogFlushInterval ms, with a static lock shared by callers and the timer thread.
 * Construction needs Framework.Instance.SettingsManager.ToolSettings already loaded, because the
 * interval, level and line limits come from it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Timers;
using Welbetor.VZeroSettings.Commons;

namespace Welbetor.VZeroSettings.Managers.LogManager
{
    public class LogManager
    {
        /// <summary>
        /// Compared with LogLevel, which Initialize copies from LogSettings, where 0 is low and 1
        /// is high.
        /// </summary>
        public int LOGLV_LOW = 0;
        public int LOGLV_HIGH = 1;

        private const string SEND_MARK = "SEND";
        private const string RECV_MARK = "RECV";
        private const string OK = "OK";
        private const string NG = "NG";

        /// <summary>
        /// The lock is static, so every LogManager instance shares it. C# locks are reentrant,
        /// which lets ComLog and StopMonitoringLog call MonitorLog and the flush while they already
        /// hold it.
        /// </summary>
        static object mMemoryLogLock = new object();

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so flushes run alongside
        /// callers of ComLog.
        /// </summary>
        Timer mLogFlushTimer;
        string mComLogFileName = string.Empty;
        string mConfigLogFileName = string.Empty;
        ConcurrentQueue<string> mMonitorLogBuffer = new ConcurrentQueue<string>();

        /// <summary>
        /// Gives the name written into each com.log line. A ComType missing from this map makes the
        /// indexer in CreateComlog throw KeyNotFoundException.
        /// </summary>
        Dictionary<Commons.Const.ComType, string> COMSTRING_DIC = new Dictionary<Commons.Const.ComType, string>()
        {
            { Commons.Const.ComType.ModbusRtu, "ModbusRTU" },
            { Commons.Const.ComType.ModbusTCP, "ModbusTCP" },
            { Commons.Const.ComType.Search, "機器検索" },
            { Commons.Const.ComType.FirmUpdate, "ファーム更新" },
        };

        /// <summary>
        /// True only between StartMonitoringLog and StopMonitoringLog, and read under
        /// mMemoryLogLock.
        /// </summary>
        bool IsMemoryLog { get; set; }

        public LogManager()
        {
            var tempPath = Util.GetTempPath();
            mComLogFileName = Path.Combine(tempPath, Const.Default.ComLog.FileName); // comログファイルのパス
            mConfigLogFileName = Path.Combine(tempPath, Const.Default.ConfigLog.FileName); // configログファイルのパス

            mLogFlushTimer = new Timer();
            // System.Timers.Timer rejects an interval of zero or less with ArgumentException, so
            // this setting must be positive.
            mLogFlushTimer.Interval = Framework.Instance.SettingsManager.ToolSettings.LogSettings.MoniterLogFlushInterval; // ●　ログファイル書き込み間隔
            mLogFlushTimer.Elapsed += LogFlushTimer_Elapsed;

            // LogLevel is copied here only once, so later edits to LogSettings.LogLevel take
            // effect only if LogLevel is set again.
            Initialize();
        }

        /// <summary>
        /// Runs on a timer thread; the lock keeps MonitorLog from enqueuing into the old queue
        /// while it is written out and replaced.
        /// </summary>
        private void LogFlushTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (mMemoryLogLock)
            {
                // ToArray takes the queued entries in enqueue order. WriteFile then keeps only the
                // newest ComLogLines lines of com.log; an empty queue still rewrites the file.
                WriteFile(mComLogFileName, Framework.Instance.SettingsManager.ToolSettings.LogSettings.ComLogLines, mMonitorLogBuffer.ToArray());
                mMonitorLogBuffer = null;
                // A fresh queue replaces the flushed one, so each entry is written only once.
                mMonitorLogBuffer = new ConcurrentQueue<string>();
            }
        }

        #region プロパティ
        public int LogLevel { get; set; }
        public int ConfigLogLines { get; set; }
        public int ComLogLines { get; set; }
        #endregion

        #region Public関数
        /// <summary>
        /// コンフィグログの記録
        /// </summary>
        /// <param name="isOk"></param>
        /// <param name="itemName"></param>
        /// <param name="before"></param>
        /// <param name="after"></param>
        /// <param name="description"></param>
        public void ConfigLog(bool isOk, string itemName, string before, string after, string description = null)
        {
            // At low level, only unchanged values that were written without error are skipped,
            // so real changes and every failure (NG) are recorded.
            if ((LogLevel == LOGLV_LOW) && (isOk) && (before == after)) return;

            var configString = CreateConfiglog(isOk, itemName, before, after, description);
            WriteFile(mConfigLogFileName, Framework.Instance.SettingsManager.ToolSettings.LogSettings.ConfigLogLines, new string[] { configString });
        }

        /// <summary>
        /// 通信ログの記録
        /// </summary>
        /// <param name="isSend"></param>
        /// <param name="isOk"></param>
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <param name="description"></param>
        public void ComLog(bool isSend, bool isOk, Commons.Const.ComType type, byte[] data, string description = null)
        {
            // At low level only NG entries pass, while at high level both OK and NG are logged.
            // The non-short-circuit & gives the same result here as &&.
            if ((LogLevel == LOGLV_LOW) & (isOk)) return;

            // While monitoring, entries go to the memory buffer and reach com.log only on the next
            // flush. The flag is read under the flush lock, so no entry lands after the final flush.
            lock (mMemoryLogLock)
            {
                if (this.IsMemoryLog)
                {
                    MonitorLog(isSend, isOk, type, data, description);
                    return;
                }
            }

            // Outside monitoring, every call reads, extends and rewrites com.log immediately.
            var comlog = CreateComlog(isSend, isOk, type, data, description);
            WriteFile(mComLogFileName, Framework.Instance.SettingsManager.ToolSettings.LogSettings.ComLogLines, new string[] { comlog });
        }

        /// <summary>
        /// 画面表示用の通信ログを登録
        /// </summary>
        /// <param name="isSend"></param>
        /// <param name="isOk"></param>
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <param name="description"></param>
        public void MonitorLog(bool isSend, bool isOk, Commons.Const.ComType type, byte[] data, string description = null)
        {
            // Applies the same level filter as ComLog, because MonitorLog is public and can also
            // be called directly.
            if ((LogLevel == LOGLV_LOW) & (isOk)) return;

            // The line is built before the lock is taken. Only the enqueue needs guarding against
            // the flush swapping mMonitorLogBuffer.
            var log = CreateComlog(isSend, isOk, type, data, description);
            lock (mMemoryLogLock)
            {
                mMonitorLogBuffer.Enqueue(log);
            }
        }

        /// <summary>
        /// デバックログを記録(「メイン画面のログレベル = 高」の時実行。)
        /// </summary>
        /// <param name="message"></param>
        public void DebugLog(string message)
        {
            if ((LogLevel == LOGLV_HIGH) && (IsMemoryLog == false))
            {
                // Frame 1 is the method that called DebugLog. Its name is left-aligned and padded
                // to 20 characters, so "Connect" gains 13 trailing spaces.
                var callerMethodName = new StackTrace().GetFrame(1).GetMethod().Name;
                callerMethodName = string.Format("{0,-20}", callerMethodName);

                var log = DateTime.Now.ToString("yy/MM/dd HH:mm:ss.fff") + "|" + callerMethodName + "|" + message;
            }
        }

        /// <summary>
        /// デバックログを記録(「メイン画面のログレベル = 高」の時実行。)
        /// </summary>
        /// <param name="funcName"></param>
        /// <param name="message"></param>
        public void DebugLog(string funcName, string message)
        {
            if (LogLevel == LOGLV_HIGH)
            {
                // Same layout as the other overload, but it takes the caller name as given and is
                // not held back while monitoring.
                funcName = string.Format("{0,-20}", funcName);

                var log = DateTime.Now.ToString("yy/MM/dd HH:mm:ss.fff") + "|" + funcName + "|" + message;
            }
        }

        public void StartMonitoringLog()
        {
            IsMemoryLog = true;
            mLogFlushTimer.Start();
        }

        /// <summary>
        /// The timer is stopped before the final flush so the two flushes do not run at once;
        /// memory logging is switched off only after the buffer is written, under the same lock
        /// as the flush, which ComLog also takes.
        /// </summary>
        public void StopMonitoringLog()
        {
            mLogFlushTimer.Stop();

            lock (mMemoryLogLock)
            {
                // com.logファイルにログを書き込む。
                LogFlushTimer_Elapsed(null, null);
                IsMemoryLog = false;
            }
        }
        #endregion

        #region Private関数
        private void Initialize()
        {
            var logSettings = Framework.Instance.SettingsManager.ToolSettings.LogSettings;
            LogLevel = logSettings.LogLevel;
            ConfigLogLines = logSettings.ConfigLogLines;
            ComLogLines = logSettings.ComLogLines;
        }

        private string CreateComlog(bool isSend, bool isOk, Commons.Const.ComType type, byte[] data, string description)
        {
            var packetType = isSend ? SEND_MARK : RECV_MARK;
            var date = DateTime.Now.ToString("yyyy/MM/dd HH:mm.ss.fff");
            var tag = GetTag();
            var serial = GetSerial();
            var result = string.Empty;
            var desc = string.Empty;
            string hexStr = null;

            // BitConverter.ToString gives dash-separated hex: {0x01, 0x03, 0xA0} becomes
            // "01-03-A0". Null data leaves the field empty.
            if (data != null) hexStr = BitConverter.ToString(data);

            // The OK/NG marker carries its own commas, so it also separates the hex from the
            // description.
            result = isOk ? ",OK," : ",NG,";
            desc = description;

            // Yields, for example: date, machine name, "ModbusRTU", tag, serial, "SEND",
            // "01-03-A0,OK,", then the description. A null tag, serial or description is written
            // as an empty field.
            return string.Format("{0},{1},{2},{3},{4},{5},{6}{7}{8}", date, Environment.MachineName, COMSTRING_DIC[type], tag, serial, packetType, hexStr, result, desc);
        }

        private string CreateConfiglog(bool isOk, string itemName, object before, object after, string description)
        {
            var date = DateTime.Now.ToString("yyyy/MM/dd HH:mm.ss.fff");
            var tag = GetTag();
            var serial = GetSerial();
            var result = string.Empty;
            var desc = string.Empty;

            // At high level, result and desc stay empty, so the line ends right after the after
            // value.
            if (LogLevel == LOGLV_LOW)
            {
                // ログレベルが「低」の場合、
                // OK/NGと補足説明の出力を行う
                result = isOk ? ",OK," : ",NG,";
                desc = description;
            }

            // itemName内の改行コードは削除する事。
            itemName = itemName.Replace("\r", "").Replace("\n", "");

            // before and after must not be null, since ToString is called on both.
            return string.Format("{0},{1},{2},{3},{4},{5},{6}{7}{8}", date, Environment.MachineName, tag, serial, itemName, before.ToString(), after.ToString(), result, desc);
        }

        private string GetTag()
        {
            var tag = string.Empty;
            if (Framework.Instance.SettingsManager != null)
            {
                // Takes the Value of the device setting whose ID is "VZ_TAG"; if there is none,
                // tag becomes null.
                tag = Framework.Instance.SettingsManager?.DeviceSettings.Settings.Find(n => n.ID == "VZ_TAG")?.Value;
            }
            return tag;
        }

        private string GetSerial()
        {
            // Both getters return an empty string while SettingsManager is not set.
            var serial = string.Empty;
            if (Framework.Instance.SettingsManager != null)
            {
                serial = Framework.Instance.SettingsManager?.DeviceSettings.SerialNumber;
            }
            return serial;
        }

        /// <summary>
        /// ファイルの末尾に文字列を書き込む。
        /// </summary>
        /// <param name="filePath">対象のファイルのフルパス。</param>
        /// <param name="limit">保存する行数。</param>
        /// <param name="newlines">末尾に記録する文字列。</param>
        private void WriteFile(string filePath, int limit, string[] newlines)
        {
            try
            {
                // Creating the file first gives ReadLines something to open on the very first
                // write.
                if (!File.Exists(filePath)) File.Create(filePath).Close();

                List<string> lines = new List<string>();
                // target.CanReadの値はファイル操作権限を表しているようだが、
                // 操作権限がないと、target.ReadLinesを実行した時点で例外が発生するため判断してはいけない。
                // なお、CanReadプロパティは任意読み取り権限の有無を表しているものではないため、
                // 読み取り権限チェックに使用してはならない。
                IEnumerable<String> target = File.ReadLines(filePath);
                lines.AddRange(target);
                lines.AddRange(newlines);

                // サイズ確認
                int size = lines.Count;
                // Keeps only the newest limit lines. With 98 existing lines, 5 new ones and a
                // limit of 100, size is 103 and GetRange(3, 100) drops the three oldest.
                if (size > limit)
                {
                    lines = lines.GetRange(size - limit, limit);
                }

                File.WriteAllLines(filePath, lines.ToArray());
            }
            catch (Exception e)
            {
                // Any read or write failure goes to DebugLog instead of propagating, so a logging
                // error does not stop the caller.
                DebugLog(e.Message);
            }
        }

        #endregion

        #region 定数
        public class Const
        {
            public class Default
            {
                public class ComLog
                {
                    public const string FileName = "com.log";
                }
                public class ConfigLog
                {
                    public const string FileName = "config.log";
                }
            }
        }
        #endregion 定数
    }
}
