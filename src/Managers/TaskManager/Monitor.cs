/*
 * Samples analog channel values and statuses from the device on a timer and keeps a rolling window
 * of samples per channel. StartMonitoring reads each channel's scale, range and decimal point
 * settings from local settings, builds fixed-length queues and output arrays, and then starts a
 * System.Timers.Timer. Each tick reads one register block, decodes a scaled value and a status
 * byte per channel, and pushes both through the queues. It then copies the queues into ValueBuffer
 * and OverStatusBuffer under DataLock, which readers of those arrays share. Channel error text
 * comes from the latest status bytes, whether GetCurrentChStatus or a tick read them.
 */
namespace Welbetor.VZeroSettings.Managers.TaskManager
{
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.ScreenManager;
using Welbetor.VZeroSettings.Managers.SettingsManager;

    public class Monitor
    {
        /// <summary>
        /// The ID prefixes get a channel number appended, so channel 3's decimal point setting is
        /// looked up as "SDP_CH3". READ_LENGTH of 48 bytes covers 8 channels at the 6 bytes per
        /// channel that ParseDataList consumes.
        /// </summary>
        private class Const
        {
            public static string POINT_ID = "SDP_CH";
            public static string SCALE_MAX_ID = "SH_CH";
            public static string SCALE_MIN_ID = "SL_CH";
            public static string RANGE_MAX_ID = "RH_CH";
            public static string RANGE_MIN_ID = "RL_CH";
            public static string INTYPE_ID = "IN_CH";
            public static string DATA_HEAD_ID = "PV_CH1";
            public static int READ_LENGTH = 48;
            /// <summary>
            /// ParseDataList uses this flag to decide whether to reverse each value's bytes and
            /// which byte of the status word to read.
            /// </summary>
            public static bool IS_BIG_ENDIAN = Util.IsBigEndianData;
        }

        /// <summary>
        /// Upper comes from the plus-side over-scale and burn-out codes, and Lower from the
        /// minus-side ones.
        /// </summary>
        public enum OverStatus
        {
            None = 0,
            Upper = 1,
            Lower = 2
        }

        /// <summary>
        /// Decodes one channel's status byte into a minor error code and two flag bits, and turns
        /// them into an over-range state or a localized error message.
        /// </summary>
        private class ChErrorStatus
        {
            public enum MinorErrorDef
            {
                None = 0,
                OverScaleP = 1,
                OverScaleM = 2,
                BurnOutP = 8,
                BurnOutM = 9,
                ADCError = 10,
            }

            /// <summary>
            /// The low six bits hold the minor error code, bit 6 the calibration error and bit 7
            /// the RJC error. For example, 0x48 (0b01001000) gives minor code 8 (BurnOutP),
            /// calibration error true and RJC error false.
            /// </summary>
            private const byte MINOR_ERROR_MASK = 0b00111111;
            private const byte CALIBERROR_BIT = 0b01000000;
            private const byte RJCERROR_BIT = 0b10000000;

            private const string CalibErrorResource = "MonitorControl.ChError.Calib";
            private const string RJCErrorResource = "MonitorControl.ChError.RJC";
            private const string OverScalePResource = "MonitorControl.ChError.OverScaleP";
            private const string OverScaleMResource = "MonitorControl.ChError.OverScaleM";
            private const string BurnOutPResource = "MonitorControl.ChError.BurnP";
            private const string BurnOutMResource = "MonitorControl.ChError.BurnM";
            private const string ADCErrorResource = "MonitorControl.ChError.AD";

            public MinorErrorDef MinorError { get; set; }
            public bool IsCalibrationError { get; set; }
            public bool IsRJCError { get; set; }

            public ChErrorStatus(byte data)
            {
                Update(data);
            }

            public void Update(byte data)
            {
                // A low-bit value with no named member, such as 3, still casts to the enum.
                // GetOverStatus and GetErrorString then fall through to their default cases.
                MinorError = (MinorErrorDef)(data & MINOR_ERROR_MASK);
                IsCalibrationError = ((data & CALIBERROR_BIT) != 0);
                IsRJCError = ((data & RJCERROR_BIT) != 0);
            }

            /// <summary>
            /// ADCError and any unnamed code give None, so only the over-scale and burn-out codes
            /// mark a sample as out of range.
            /// </summary>
            public OverStatus GetOverStatus()
            {
                switch (MinorError)
                {
                    case MinorErrorDef.OverScaleP:
                        return OverStatus.Upper;

                    case MinorErrorDef.BurnOutP:
                        return OverStatus.Upper;

                    case MinorErrorDef.OverScaleM:
                        return OverStatus.Lower;

                    case MinorErrorDef.BurnOutM:
                        return OverStatus.Lower;

                    default:
                        return OverStatus.None;
                }
            }

            /// <summary>
            /// RJC takes priority over calibration, which takes priority over the minor code. A
            /// byte with bit 7 and minor code 1 reports only the RJC message. The result is an
            /// empty string when nothing is set.
            /// </summary>
            public string GetErrorString()
            {
                if(IsRJCError == true)
                {
                    return Framework.GetString(RJCErrorResource);
                }

                if(IsCalibrationError == true)
                {
                    return Framework.GetString(CalibErrorResource);
                }

                switch (MinorError)
                {
                    case MinorErrorDef.OverScaleP:
                        return Framework.GetString(OverScalePResource);

                    case MinorErrorDef.OverScaleM:
                        return Framework.GetString(OverScaleMResource);

                    case MinorErrorDef.BurnOutP:
                        return Framework.GetString(BurnOutPResource);

                    case MinorErrorDef.BurnOutM:
                        return Framework.GetString(BurnOutMResource);

                    case MinorErrorDef.ADCError:
                        return Framework.GetString(ADCErrorResource);

                    default:
                        return string.Empty;
                }
            }
        }
        /// <summary>
        /// Guards TempQueue, OverStatusQueue, ValueBuffer and OverStatusBuffer. It is public so
        /// code outside the class can lock it while reading the buffers.
        /// </summary>
        public object DataLock = new object();
        /// <summary>
        /// Indexed by 0-based channel and then by sample, oldest first. Each row's length equals
        /// the samplingNum last passed to InitializeDataBuffer.
        /// </summary>
        public double[][] ValueBuffer;
        public OverStatus[][] OverStatusBuffer;
        /// <summary>
        /// Null whenever monitoring is stopped. StopMonitoring and the tick handler both test it.
        /// </summary>
        private System.Timers.Timer DataTimer;
        /// <summary>
        /// Each queue always holds exactly buffSize items, because every tick dequeues one item
        /// before enqueuing one. The queue therefore works as a sliding window.
        /// </summary>
        private Queue<double>[] TempQueue;
        private Queue<OverStatus>[] OverStatusQueue;
        /// <summary>
        /// Keyed by 1-based channel number, while the queues and buffers use 0-based indexes.
        /// Callers therefore add 1, as ParseDataList does with chNum.
        /// </summary>
        private Dictionary<int, ChErrorStatus> StatusDic = new Dictionary<int, ChErrorStatus>
        {
            { 1, new ChErrorStatus(0) },
            { 2, new ChErrorStatus(0) },
            { 3, new ChErrorStatus(0) },
            { 4, new ChErrorStatus(0) },
            { 5, new ChErrorStatus(0) },
            { 6, new ChErrorStatus(0) },
            { 7, new ChErrorStatus(0) },
            { 8, new ChErrorStatus(0) },
        };

        /// <summary>
        /// Keyed by 1-based channel. ReadLocalChSettings fills it, and ParseDataList reads
        /// DecimalPointPosition from it to scale raw values.
        /// </summary>
        private Dictionary<int, ChSettings> SettingsDic = new Dictionary<int, ChSettings>
        {
            { 1, new ChSettings() },
            { 2, new ChSettings() },
            { 3, new ChSettings() },
            { 4, new ChSettings() },
            { 5, new ChSettings() },
            { 6, new ChSettings() },
            { 7, new ChSettings() },
            { 8, new ChSettings() },
        };
        /// <summary>
        /// Reads STS_CH1 onward one register at a time and returns false at the first failed read.
        /// Channels read before the failure keep their new status. The unboxing cast needs the
        /// parsed object to be a boxed byte, or it throws InvalidCastException.
        /// </summary>
        public bool GetCurrentChStatus()
        {
            for (int ch = 1; ch <= Commons.Const.ChannelMax; ch++)
            {
                string statusID = string.Format("STS_CH{0}", ch);
                object objStatus;
                if (Framework.Instance.CommunicationManager.ReadAndParseRegister(statusID, out objStatus) == false)
                {
                    return false;
                }
                StatusDic[ch].Update((byte)objStatus);
            }
            return true;
        }

        /// <summary>
        /// ch is 1-based, and a channel number outside the dictionary throws KeyNotFoundException.
        /// </summary>
        public string GetErrorString(int ch)
        {
            return StatusDic[ch].GetErrorString();
        }

        /// <summary>
        /// Returns the same dictionary instance every time. A later ReadLocalChSettings call
        /// therefore changes the entries a caller already holds.
        /// </summary>
        public Dictionary<int, ChSettings> GetMonitorChSettings()
        {
            ReadLocalChSettings();
            return SettingsDic;
        }

        /// <summary>
        /// Does nothing when monitoring is not running. InitializeDataBuffer discards all samples
        /// collected so far, so the window starts again from NaN.
        /// </summary>
        public void ChangeMonitoringParam(int samplingNum, int samplingSpan)
        {
            //モニタリング周期時間の変更
            if (DataTimer != null)
            {
                //カウントダウンを一時止めます
                DataTimer.Stop();

                //バッファを初期化
                DataTimer.Interval = samplingSpan;
                // Stopping the timer starts no new tick; a tick already running holds DataLock
                // while it uses the queues, and the queues are replaced under the same lock.
                InitializeDataBuffer(samplingNum);

                //カウントダウンを再開
                DataTimer.Start();
            }
        }

        /// <summary>
        /// Settings are read before the buffers are built, and the buffers before the timer starts.
        /// This way the first tick already finds a decimal point position and queues to work with.
        /// samplingSpan is the timer interval in milliseconds, and the method always returns true.
        /// </summary>
        public bool StartMonitoring(int samplingNum, int samplingSpan)
        {
            if (DataTimer != null)
            {
                StopMonitoring();
            }

            ReadLocalChSettings();

            //バッファの初期化
            InitializeDataBuffer(samplingNum);

            //監視スレッド開始
            DataTimer = new System.Timers.Timer(samplingSpan);
            DataTimer.AutoReset = true;
            // Removing the handler before adding it keeps it subscribed only once.
            DataTimer.Elapsed -= SamplingTimeHandler;
            DataTimer.Elapsed += SamplingTimeHandler;
            DataTimer.Start();

            //モニタリングログ開始
            Framework.Instance.LogManager.StartMonitoringLog();
            return true;
        }

        public void StopMonitoring()
        {
            if (DataTimer != null)
            {
                // Disabling the timer first makes a tick that fires during shutdown see Enabled
                // false and return before it reads the device.
                DataTimer.Enabled = false;
            }

            //モニタリングログ停止
            Framework.Instance.LogManager.StopMonitoringLog();
            DataTimer?.Stop();
            DataTimer?.Dispose();
            DataTimer = null;
        }

        /// <summary>
        /// Runs on a thread pool thread each interval. If the register read fails, no sample is
        /// added, but the buffers are still recopied from the unchanged queues.
        /// </summary>
        private void SamplingTimeHandler(object sender, System.EventArgs e)
        {
            if (DataTimer == null)
            {
                return;
            }

            if (DataTimer?.Enabled != true)
            {
                return;
            }
            
            var data = new List<byte>();
            if (Framework.Instance.CommunicationManager.ReadRegister(
                Const.DATA_HEAD_ID, Const.READ_LENGTH, out data) == true)
            {
                lock (DataLock)
                {
                    ParseDataList(data);
                }
            }
            
            // Queue.CopyTo writes from the oldest item, so index 0 of each buffer row is the
            // oldest sample. The copy fits because each queue and its buffer row were sized from
            // the same buffSize.
            lock (DataLock)
            {
                for (int ch = 0; ch < Commons.Const.ChannelMax; ch++)
                {
                    TempQueue[ch].CopyTo(ValueBuffer[ch], 0);
                }

                for (int ch = 0; ch < Commons.Const.ChannelMax; ch++)
                {
                    OverStatusQueue[ch].CopyTo(OverStatusBuffer[ch], 0);
                }
            }
        }
        /// <summary>
        /// Each channel takes 6 bytes: a 4-byte signed raw value, then a 2-byte status word. For
        /// example, channel 2's value is bytes 6 to 9 and its status word is bytes 10 and 11. data
        /// must hold 6 bytes for every channel, or BitConverter.ToInt32 gets fewer than 4 bytes and
        /// throws.
        /// </summary>
        private void ParseDataList(List<byte> data)
        {
            int headIndex = 0;
            var byteArray = data.ToArray();

            for (int ch = 0; ch < Commons.Const.ChannelMax; ch++)
            {
                int chNum = ch + 1;
                //FLOAT CONVERTのパース
                var tempByte = byteArray.Skip(headIndex).Take(4).ToArray();
                headIndex += 4;
                // BitConverter reads in the host's byte order, so big-endian data is reversed
                // first. That step assumes a little-endian host.
                if (Const.IS_BIG_ENDIAN == true)
                {
                    Array.Reverse(tempByte);
                }
                // The raw integer is scaled by the channel decimal point position, for example raw
                // 1234 with position 2 gives 12.34. The decimal scaling keeps 0.7 from becoming
                // 0.6999..., which the display would cut to 0.6.
                double tempValue = (double)Util.ConvertToDecimal(BitConverter.ToInt32(tempByte, 0),
                    SettingsDic[chNum].DecimalPointPosition);
                TempQueue[ch].Dequeue();
                TempQueue[ch].Enqueue(tempValue);

                //Status情報のパース＆更新
                byte status;
                // headIndex already points at the status word here. Only its low-order byte is
                // kept: the second byte for big-endian data, the first otherwise.
                if (Const.IS_BIG_ENDIAN == true)
                {
                    status = data[headIndex + 1];
                }
                else
                {
                    status = data[headIndex];
                }
                headIndex += 2;

                StatusDic[chNum].Update(status);
                
                //OverHighET/OverLowETの更新
                OverStatusQueue[ch].Dequeue();
                OverStatusQueue[ch].Enqueue(StatusDic[chNum].GetOverStatus());
            }
        }
        /// <summary>
        /// Every queue is prefilled with buffSize NaN or None entries, so the Dequeue in
        /// ParseDataList always has an item to remove. buffSize must be at least 1, because Dequeue
        /// on an empty queue throws InvalidOperationException. The new arrays are built outside the
        /// lock to keep the locked section short.
        /// </summary>
        private void InitializeDataBuffer(int buffSize)
        {
            //MAX CHの数だけ初期化
            var tempQueue = new List<Queue<double>>();
            var overStatusQueue = new List<Queue<OverStatus>>();
            for (int ch = 0; ch < Commons.Const.ChannelMax; ch++)
            {
                var item = new Queue<double>();
                for (int i = 0; i < buffSize; i++)
                {
                    item.Enqueue(double.NaN);

                }
                tempQueue.Add(item);

                var statusItem = new Queue<OverStatus>();
                for (int i = 0; i < buffSize; i++)
                {
                    statusItem.Enqueue(OverStatus.None);
                }
                overStatusQueue.Add(statusItem);
            }

            //実際バインドされるハンドルは、集約した配列メンバになるので
            //ロックはかけるものの、処理負荷軽減と剥き出しの動的配列に対してロックをかけない為の集約方針とする
            lock (DataLock)
            {
                // The queues are swapped under the lock too, so a running tick never sees new
                // queues with old buffers.
                TempQueue = tempQueue.ToArray();
                OverStatusQueue = overStatusQueue.ToArray();

                // Unfilled slots stay NaN, so they are distinct from a real 0 reading. The
                // over-status rows are left at the default value, which is OverStatus.None.
                var tempArr = new List<double[]>();
                for (int i = 0; i < Commons.Const.ChannelMax; i++)
                {
                    var data = new double[buffSize];
                    for (int j = 0; j < buffSize; j++)
                    {
                        data[j] = double.NaN;
                    }

                    tempArr.Add(data);
                }
                ValueBuffer = tempArr.ToArray();

                var overArr = new List<OverStatus[]>();
                for (int i = 0; i < Commons.Const.ChannelMax; i++)
                {
                    var data = new OverStatus[buffSize];
                    overArr.Add(data);
                }
                OverStatusBuffer = overArr.ToArray();
            }
        }        

        /// <summary>
        /// A channel whose six settings don't all exist and parse as integers keeps its previous
        /// values. Max and Min come from the scale settings, or from the range settings for TC and
        /// RTD inputs. For example, a scale max of 10000 with decimal point position 2 becomes
        /// 100.00.
        /// </summary>
        private void ReadLocalChSettings()
        {
            var settingMgr = Framework.Instance.SettingsManager;
            for (int i = 1; i <= Commons.Const.ChannelMax; i++)
            {

                int decimalPointPosition;
                int maxPoint;
                int minPoint;
                int rangeMaxPoint;
                int rangeMinPoint;
                int inType;
                // The && chain stops at the first failure, so the later settings of that channel
                // are not looked up.
                if (GetSettingsValue(Const.POINT_ID + i.ToString(), out decimalPointPosition) &&
                    GetSettingsValue(Const.SCALE_MAX_ID + i.ToString(), out maxPoint) &&
                    GetSettingsValue(Const.SCALE_MIN_ID + i.ToString(), out minPoint) &&
                    GetSettingsValue(Const.RANGE_MAX_ID + i.ToString(), out rangeMaxPoint) &&
                    GetSettingsValue(Const.RANGE_MIN_ID + i.ToString(), out rangeMinPoint) &&
                    GetSettingsValue(Const.INTYPE_ID + i.ToString(), out inType))
                {
                    SettingsDic[i].DecimalPointPosition = decimalPointPosition;
                    SettingsDic[i].Max = Util.ConvertToDecimal(maxPoint, decimalPointPosition);
                    SettingsDic[i].Min = Util.ConvertToDecimal(minPoint, decimalPointPosition);
                    if(IsUserRange(inType) == true)
                    {
                        SettingsDic[i].Max = Util.ConvertToDecimal(rangeMaxPoint, decimalPointPosition);
                        SettingsDic[i].Min = Util.ConvertToDecimal(rangeMinPoint, decimalPointPosition);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Returns true only for thermocouple (TC) or RTD signal types. A null entry in
        /// SIGNAL_RANGE_DIC makes type null, so the method returns false.
        /// </summary>
        private bool IsUserRange(int inType)
        {
            var type = Commons.Const.SIGNAL_RANGE_DIC[inType]?.SType;
            if(type == InputSignalType.SignalType.TC)
            {
                return true;
            }
            if(type == InputSignalType.SignalType.RTD)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// value is 0 whenever the method returns false. Both failure paths log the same message.
        /// </summary>
        private bool GetSettingsValue(string id, out int value)
        {
            value = 0;
            var settings = Framework.Instance.SettingsManager.FindSettingByIDLocal(id);
            if (settings == null)
            {
                Framework.Instance.LogManager.DebugLog("アナログ入力設定が定義されていません");
                return false;
            }
            if (int.TryParse(settings.Value, out value) == false)
            {
                Framework.Instance.LogManager.DebugLog("アナログ入力設定が定義されていません");
                return false;
            }
            return true;
        }
    }
}
