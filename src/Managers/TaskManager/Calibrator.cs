/*
 * Runs a calibration of one measuring range on one channel of the connected device, writing and
 * polling registers through Framework.Instance.CommunicationManager and showing progress and
 * result dialogs through ScreenManager. StartCalibrationAsync drives the sequence on a worker
 * task: preparation writes, a Zero step, a user check, Full and Calc steps, a finish command,
 * reading back the zero and full values, a second user check, and saving with a timestamp. Every
 * step reads or writes the single shared ResultArgs instance. Each return path raises
 * CalibrationFinishedHandler with that instance, so the handler reads the outcome from its Status.
 * Range data sits in tables indexed or keyed by RangeType, and per-channel command bits come from
 * BitDic. StartInitialize and ChangeTestMode are separate calls that send their own device
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.ScreenManager;
using static Welbetor.VZeroSettings.Managers.ScreenManager.ScreenManager;

namespace Welbetor.VZeroSettings.Managers.TaskManager
{
    /// <summary>
    /// 校正処理を実行する。
    /// </summary>
    public class Calibrator
    {
        /// <summary>
        /// Pause in milliseconds between status polls in CalibrationProc; CalibrationTimeout is
        /// also divided by it to get the number of polls.
        /// </summary>
        private const int CHECK_STATE_INTERVAL = 200;   // ms

        // レンジ数
        public static int RangeTypeMax = 12;

        // ZeroOK/FullOKから抽出する文字列
        public static string ValueMaskString = "OK";

        // レンジ
        public enum RangeType
        {
            /// <summary>
            /// A member's integer value is used directly as an index into RangeInfoArray, so the
            /// member order must match that array's row order: Range20mV is row 0 and
            /// Range2000ohm4wire is row 12. CalibrationInputDic is keyed by member, so it does not
            /// depend on order.
            /// </summary>
            Range20mV,
            Range60mV,
            Range200mV,
            Range1V,
            Range2V,
            Range6V,
            Range20V,
            Range60V,
            Range200ohm3wire,
            Range400ohm3wire,
            Range200ohm4wire,
            Range400ohm4wire,
            Range2000ohm4wire
        };

        // レンジ情報
        private readonly RangeTypeInfo[] RangeInfoArray =
        new RangeTypeInfo[] {
            new RangeTypeInfo("RangeType.20mV","U_20MV_ZERO_CH{0}","U_20MV_SPAN_CH{0}","CALB_DAYTIM_20MV1_CH{0}","CALB_DAYTIM_20MV2_CH{0}"),
            new RangeTypeInfo("RangeType.60mV","U_60MV_ZERO_CH{0}","U_60MV_SPAN_CH{0}","CALB_DAYTIM_60MV1_CH{0}","CALB_DAYTIM_60MV2_CH{0}"),
            new RangeTypeInfo("RangeType.200mV","U_200MV_ZERO_CH{0}","U_200MV_SPAN_CH{0}","CALB_DAYTIM_200MV1_CH{0}","CALB_DAYTIM_200MV2_CH{0}"),
            new RangeTypeInfo("RangeType.1V","U_1V_ZERO_CH{0}","U_1V_SPAN_CH{0}","CALB_DAYTIM_1V1_CH{0}","CALB_DAYTIM_1V2_CH{0}"),
            new RangeTypeInfo("RangeType.2V","U_2V_ZERO_CH{0}","U_2V_SPAN_CH{0}","CALB_DAYTIM_2V1_CH{0}","CALB_DAYTIM_2V2_CH{0}"),
            new RangeTypeInfo("RangeType.6V","U_6V_ZERO_CH{0}","U_6V_SPAN_CH{0}","CALB_DAYTIM_6V1_CH{0}","CALB_DAYTIM_6V2_CH{0}"),
            new RangeTypeInfo("RangeType.20V","U_20V_ZERO_CH{0}","U_20V_SPAN_CH{0}","CALB_DAYTIM_20V1_CH{0}","CALB_DAYTIM_20V2_CH{0}"),
            new RangeTypeInfo("RangeType.60V","U_60V_ZERO_CH{0}","U_60V_SPAN_CH{0}","CALB_DAYTIM_60V1_CH{0}","CALB_DAYTIM_60V2_CH{0}"),
            new RangeTypeInfo("RangeType.200ohm3wire","U_200OHM_3W_ZERO_CH{0}","U_200OHM_3W_SPAN_CH{0}","CALB_DAYTIM_200OHM3W1_CH{0}","CALB_DAYTIM_200OHM3W2_CH{0}"),
            new RangeTypeInfo("RangeType.400ohm3wire","U_400OHM_3W_ZERO_CH{0}","U_400OHM_3W_SPAN_CH{0}","CALB_DAYTIM_400OHM3W1_CH{0}","CALB_DAYTIM_400OHM3W2_CH{0}"),
            new RangeTypeInfo("RangeType.200ohm4wire","U_200OHM_4W_ZERO_CH{0}","U_200OHM_4W_SPAN_CH{0}","CALB_DAYTIM_200OHM4W1_CH{0}","CALB_DAYTIM_200OHM4W2_CH{0}"),
            new RangeTypeInfo("RangeType.400ohm4wire","U_400OHM_4W_ZERO_CH{0}","U_400OHM_4W_SPAN_CH{0}","CALB_DAYTIM_400OHM4W1_CH{0}","CALB_DAYTIM_400OHM4W2_CH{0}"),
            new RangeTypeInfo("RangeType.2000ohm4wire","U_2000OHM_4W_ZERO_CH{0}","U_2000OHM_4W_SPAN_CH{0}","CALB_DAYTIM_2000OHM4W1_CH{0}","CALB_DAYTIM_2000OHM4W2_CH{0}"),
        };

        // キャリブレーション入力種別
        private readonly Dictionary<RangeType, byte> CalibrationInputDic = new Dictionary<RangeType, byte>() {
            {RangeType.Range20mV,     0x01},
            {RangeType.Range60mV,     0x02},
            {RangeType.Range200mV,    0x03},
            {RangeType.Range1V,       0x04},
            {RangeType.Range2V,       0x05},
            {RangeType.Range6V,       0x06},
            {RangeType.Range20V,      0x08},
            {RangeType.Range60V,      0x09},
            {RangeType.Range200ohm3wire,  0x1b},
            {RangeType.Range400ohm3wire,  0x1a},
            {RangeType.Range200ohm4wire,  0x1d},
            {RangeType.Range400ohm4wire,  0x1c},
            {RangeType.Range2000ohm4wire, 0x0f},
        };

        // CH毎命令Bit
        private class CommandBit
        {
            /// <summary>
            /// Bit masks for one channel, each written alone to CALIB_EXEC_AFE. CalibrationProc
            /// sends Zero, Full or Calc for the matching step, and WriteFinishCalibration sends
            /// Finish.
            /// </summary>
            public uint Zero;
            public uint Full;
            public uint Calc;
            public uint Finish;

            public CommandBit(uint zero, uint full, uint calc, uint finish)
            {
                Zero = zero;
                Full = full;
                Calc = calc;
                Finish = finish;
            }
        }

        /// <summary>
        /// Channel n (1 to 8) sets bit n-1 within each byte of the 32-bit value: Zero uses the
        /// lowest byte, Full the next, Calc the third and Finish the top. For channel 3 that gives
        /// 0x04, 0x400, 0x40000 and 0x4000000. Looking up a channel outside 1 to 8 throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<int, CommandBit> BitDic = new Dictionary<int, CommandBit>() {
            { 1, new CommandBit(0x00000001, 0x00000100, 0x00010000, 0x01000000) },
            { 2, new CommandBit(0x00000002, 0x00000200, 0x00020000, 0x02000000) },
            { 3, new CommandBit(0x00000004, 0x00000400, 0x00040000, 0x04000000) },
            { 4, new CommandBit(0x00000008, 0x00000800, 0x00080000, 0x08000000) },
            { 5, new CommandBit(0x00000010, 0x00001000, 0x00100000, 0x10000000) },
            { 6, new CommandBit(0x00000020, 0x00002000, 0x00200000, 0x20000000) },
            { 7, new CommandBit(0x00000040, 0x00004000, 0x00400000, 0x40000000) },
            { 8, new CommandBit(0x00000080, 0x00008000, 0x00800000, 0x80000000) },
        };

        /// <summary>
        /// レンジ情報
        /// </summary>
        private class RangeTypeInfo
        {
            /// <summary>
            /// Each ID is a format string whose {0} is replaced by the channel number through
            /// RepCh; for Range20mV on channel 2 the zero ID becomes U_20MV_ZERO_CH2. LabelResource
            /// is a key passed to Framework.GetString, not display text.
            /// </summary>
            public string LabelResource { get; set; }
            public string ZeroValueID { get; set; }
            public string FullValueID { get; set; }
            /// <summary>
            /// TimeIDH and TimeIDL name the two registers that WriteUnixTime fills with the save
            /// time in SaveFixedValue.
            /// </summary>
            public string TimeIDH { get; set; }
            public string TimeIDL { get; set; }

            public RangeTypeInfo(string label, string zero, string full, string timeH, string timeL)
            {
                LabelResource = label;
                ZeroValueID = zero;
                FullValueID = full;
                TimeIDH = timeH;
                TimeIDL = timeL;
            }
        }

        private class Const
        {
            /// <summary>
            /// Written to FREQ_CH{n} during preparation, whatever the range.
            /// </summary>
            public static byte FREQ_VALUE_COMMON = 0x02; // Freq:2

        }


        /// <summary>
        /// Int/Float対応可能な結果クラス
        /// </summary>
        private CalibrationProgressEventArgs ResultArgs = new CalibrationProgressEventArgs();

        /// <summary>
        /// モード
        /// </summary>
        public enum DeviceMode
        {
            Normal = 0,
            Test,
        }
        /// <summary>
        /// Changed only by ChangeTestMode: set to the requested mode after a successful write, or
        /// forced to Normal when the write fails.
        /// </summary>
        public DeviceMode Mode { get; private set; } = DeviceMode.Normal;

        // 校正種別
        public enum CalibrationType
        {
            /// <summary>
            /// Selects which BitDic mask and CalibrationProgressState CalibrationProc uses;
            /// ReadAndStoreValue treats any value other than Zero as Full.
            /// </summary>
            Zero = 0,
            Full,
            Calc,
        }

        // 校正状態
        private enum CalibrationProgressState
        {
            /// <summary>
            /// Compared with the byte read from CAL_STS_CH{n}; each step of CalibrationProc waits
            /// until the register shows its own value.
            /// </summary>
            ZeroCalFinished = 0x02,
            FullCalFinished = 0x04,
            CalcFinished = 0x06,
        }

        // 校正結果
        public enum CalibrationResult
        {
            Success = 0,     //結果OK
            failed = 1,      //結果NG
            Timeout = 2      //タイムアウト
        }

        // 校正結果(ステータスコード)
        public enum CalibrationResultCode
        {
            /// <summary>
            /// Built by casting the byte read from CAL_ERR_CODE_CH{n}. Any value other than
            /// Success, including a byte with no named member here, ends the poll as a device
            /// failure.
            /// </summary>
            Success = 0,
            InvalidInput = 1,
            OutOfRange = 2,
            ParameterWritingError = 3,
	        InvalidRangeSettings = 4,
            CalculationError = 5,
        }

        /// <summary>
        /// タスク動作状態を表す列挙型
        /// </summary>
        public enum TaskStatus
        {
            /// <summary>
            /// 停止
            /// </summary>
            Stop,

            /// <summary>
            /// 正常終了
            /// </summary>
            SuccessfulFinished,

            /// <summary>
            /// キャンセル
            /// </summary>
            Canceled, 

            /// <summary>
            /// 登録しない
            /// </summary>
            Ignore,

            /// <summary>
            /// デバイス処理失敗（ステータスコードがErrorだった場合）
            /// </summary>
            DeviceFailed,
            
            /// <summary>
            /// 校正処理タイムアウト
            /// </summary>
            CalibrationTimeOut,

            /// <summary>
            /// タスク動作に失敗
            /// </summary>
            TaskFailed,          
        }


        /// <summary>
        /// 校正終了イベント
        /// </summary>
        public event EventHandler<CalibrationProgressEventArgs> CalibrationFinishedHandler;

        /// <summary>
        /// 番号からレンジ名（ラベル）を返す
        /// </summary>
        /// <param name="rangeIndex"></param>
        /// <returns></returns>
        public string GetRangeName(int rangeIndex)
        {
            // An index at or past the table length gives an empty string; otherwise the label key
            // of that row is looked up through Framework.GetString.
            string rangeName = string.Empty;
            if (rangeIndex < RangeInfoArray.Length)
            {
                rangeName = Framework.GetString(RangeInfoArray[rangeIndex].LabelResource);
            }
            return rangeName;
        }


        // 初期化
        public bool StartInitialize()
        {

            //  メイン処理
            Task.Run(() =>
            {
                // CalibrationStartDelay is split into two equal waits around the 50% progress
                // update; for a delay of 1000 the dialog stays about 500 ms at each stage before
                // the finished text appears.
                int delay = Framework.Instance.SettingsManager.ToolSettings.Tuning.CalibrationStartDelay;
                // Unlike the calibration dialogs, this dialog is given no cancel action (null).
                ScreenManager.ScreenManager.ShowProgressDialog(true, Framework.GetString("CalibrationControl.StartingCalibration"), null, CancelButtonMode.ShowAll);

                // 初期化指示
                short SetData = -2345;

                // If the write fails, the dialog is closed and the waits and updates below are
                // skipped.
                if (false == Framework.Instance.CommunicationManager.ParseAndWriteRegister("CALIB_INIT", SetData))
                {
                    // ダイアログを閉じる
                    ScreenManager.ScreenManager.AbortProgressDialog();
                    return;
                }

                // 電文送信したので一定時間待つ
                System.Threading.Thread.Sleep(delay / 2);

                ScreenManager.ScreenManager.UpdateProgressDialog(50,
                                                                 Framework.GetString("CalibrationControl.StartingCalibration"));

                // 電文送信したので一定時間待つ
                System.Threading.Thread.Sleep(delay / 2);

                // ダイアログ表示の更新
                ScreenManager.ScreenManager.UpdateProgressDialog(100,
                                                                 Framework.GetString("CalibrationControl.StartedCalibration"));//校正開始処理が完了しました。
            });
            // Returned as soon as the task is queued, so it does not report whether CALIB_INIT was
            // written.
            return true;
        }

        /// <summary>
        /// 校正処理を開始します。
        /// 非同期プロセスである事に注意してください。
        /// </summary>
        public async void StartCalibrationAsync(int ch, RangeType rangeType)
        {
            // レンジ情報を検索
            int rangeIndex = (int)rangeType;
            // The label is found from the enum's integer value and given the range prefix; it
            // heads every progress and result dialog of this run.
            string rangeName = GetRangeName(rangeIndex);
            rangeName = Framework.GetString("CalibrationControl.RangePrefix") + rangeName;

            // 校正処理を実行
            await Task.Run(() =>
            {
                // キャンセルボタンON
                String message = string.Format("{0}:{1}", rangeName, Framework.GetString("CalibrationControl.ResultDialog.State.ZeroProgress"));
                // PostCancelInProgress is the dialog's cancel action; it raises the cancel flag,
                // which CalibrationProc checks on each poll.
                ScreenManager.ScreenManager.ShowProgressDialog(false, message, new Action(PostCancelInProgress), CancelButtonMode.ShowCancelButtonOnly);

                // 校正準備
                if (this.CalibrationPreparation(ch, rangeType) == false)
                {
                    // CalibrationPreparation sets no Status of its own, so TaskFailed is set here
                    // before the event is raised.
                    ResultArgs.Status = TaskStatus.TaskFailed;
                    PostErrorFinished(false);
                    return;
                }

                // プリセットパラメータ設定
                if (this.WritePresetParameter(ch, rangeType) == false)
                {
                    ResultArgs.Status = TaskStatus.TaskFailed;
                    PostErrorFinished(false);
                    return;
                }

                // 校正処理開始前の同時刻アクセス防止のwait
                System.Threading.Thread.Sleep(Framework.Instance.SettingsManager.ToolSettings.Tuning.CalibrationProcDelay * Commons.Const.MS_TO_S);

                // ダイアログ表示の更新
                ScreenManager.ScreenManager.UpdateProgressDialog(45, message);

                // ゼロ校正
                if (this.CalibrationProc(ch, rangeType, CalibrationType.Zero) == false)
                {
                    // CalibrationProc has already set Status to TaskFailed, Canceled,
                    // CalibrationTimeOut or DeviceFailed, so PostErrorFinished is called without
                    // overriding it.
                    PostErrorFinished(false);
                    return;
                }

                // ダイアログ表示の更新
                ScreenManager.ScreenManager.UpdateProgressDialog(100, message);

                // ユーザー判定用ダイアログ表示
                MessageBoxResult ret = ScreenManager.ScreenManager.ShowCalibrationResultDialog(rangeName, ResultArgs.ZeroValue);

                // ユーザー判定で中断になった場合
                if (ret == MessageBoxResult.Cancel)
                {
                    // Cancel in the first result dialog ends the run as Canceled before the Full
                    // step; any other answer continues.
                    PostErrorFinished(true);
                    return;
                }

                // キャンセルボタンON
                message = string.Format("{0} :{1}", rangeName, Framework.GetString("CalibrationControl.ResultDialog.State.FullProgress"));
                // A new progress dialog with the same cancel action covers the Full and Calc
                // steps.
                ScreenManager.ScreenManager.ShowProgressDialog(false, message, new Action(PostCancelInProgress), CancelButtonMode.ShowCancelButtonOnly);

                // Full校正処理開始前の同時刻アクセス防止のwait
                System.Threading.Thread.Sleep(Framework.Instance.SettingsManager.ToolSettings.Tuning.CalibrationProcDelay * Commons.Const.MS_TO_S);

                // ダイアログ表示の更新
                ScreenManager.ScreenManager.UpdateProgressDialog(45, message);

                // Full校正
                if (this.CalibrationProc(ch, rangeType, CalibrationType.Full) == false)
                {
                    PostErrorFinished(false);
                    return;
                }

                // ダイアログ表示の更新
                ScreenManager.ScreenManager.UpdateProgressDialog(60, message);

                // 演算実行
                if (this.CalibrationProc(ch, rangeType, CalibrationType.Calc) == false)
                {
                    // A failure here skips WriteFinishCalibration below and the read-back;
                    // CalibrationProc writes the Finish bit itself only on a device error.
                    PostErrorFinished(false);
                    return;
                }

                // 校正完了
                if (this.WriteFinishCalibration(ch) == false)
                {
                    PostErrorFinished(false);
                    return;
                }

                // 待機
                System.Threading.Thread.Sleep(500);

                // 校正結果読み出し
                if (this.ReadCalibrationResult(ch, rangeType) == false)
                {
                    // ReadCalibrationResult sets TaskFailed itself before returning false.
                    PostErrorFinished(false);
                    return;
                }

                // ダイアログ表示の更新
                ScreenManager.ScreenManager.UpdateProgressDialog(100, message);

                // ユーザー判定用ダイアログ表示
                ret = ScreenManager.ScreenManager.ShowCalibrationResultDialog(rangeName, ResultArgs.ZeroValue, ResultArgs.FullValue);

                // ユーザー判定で中断になった場合
                if (ret == MessageBoxResult.Cancel)
                {
                    // Cancel in the second dialog ends the run as Ignore: the values are already
                    // in ResultArgs, but USER_CALIB_WRITE and the timestamp are not written.
                    PostIgnoreResult();
                    return;
                }

                //ゼロ/フル校正値が取得できた場合のみ校正値保持を実行
                // 校正値登録
                if (SaveFixedValue(ch, rangeType, DateTime.Now) == false)
                {
                    // SaveFixedValue sets no Status on failure, so TaskFailed is set here.
                    // ResultArgs.LastUpdate may already hold the new time if only the timestamp
                    // write failed.
                    ResultArgs.Status = TaskStatus.TaskFailed;
                    PostErrorFinished(false);
                    return;
                }

                // 完了イベント通知（正常終了）
                ResultArgs.Status = TaskStatus.SuccessfulFinished;
                // The handler gets the shared ResultArgs with SuccessfulFinished and this run's
                // ZeroValue, FullValue and LastUpdate.
                this.CalibrationFinishedHandler?.Invoke(this, ResultArgs);
            });
        }

        /// <summary>
        /// テストモード変更を行う
        /// (シャットダウン時はisShutdownModeをtrue)
        /// </summary>
        public bool ChangeTestMode(bool isOn, bool isShutdownMode = false)
        {
            // ret stays false only when a register write is attempted and fails; the two no-op
            // checks below return true without writing anything.
            bool ret = false;

            if (Mode == DeviceMode.Test && isOn == true)
            {
                return true;
            }

            if (Mode == DeviceMode.Normal && isOn == false)
            {
                return true;
            }

            // Entering and leaving use different registers: TEST_MODE with a short value to enter,
            // WDT_TEST with a byte value to leave.
            if (isOn == true)
            {
                //校正モードへの切り替え要求
                ret = Framework.Instance.CommunicationManager.ParseAndWriteRegister("TEST_MODE", (short)3456);
            }
            else
            {
                //テストモード解除
                ret = Framework.Instance.CommunicationManager.ParseAndWriteRegister("WDT_TEST", (byte)2);
            }

            // 失敗
            if (ret == false)
            {
                // ホーム画面に遷移する
                Mode = DeviceMode.Normal;
                // A failed write in either direction forces Mode to Normal, drops the connection
                // and returns to the home screen; false is then returned.
                Framework.Instance.CommunicationManager.Disconnect(true);
                Framework.Instance.ScreenManager.ShowHomeScreen();
            }
            else
            {
                // 成功時だけ反映
                Mode = isOn ? DeviceMode.Test : DeviceMode.Normal;

                // シャットダウンモードでない場合にメッセージを表示
                if ((Mode == DeviceMode.Normal) && (isShutdownMode == false))
                {
                    // Leaving test mode also disconnects and returns home, but only outside
                    // shutdown; entering test mode shows nothing here.
                    ScreenManager.ScreenManager.ShowMessageDialog(MessageBoxButton.OK, Framework.GetString("CalibrationControl.LeaveTestModeMessage"), MessageBoxImage.Exclamation);
                    Framework.Instance.CommunicationManager.Disconnect(true);

                    // ホーム画面に遷移する
                    Framework.Instance.ScreenManager.ShowHomeScreen();
                }
            }

            return ret;
        }

        /// <summary>
        /// 校正準備コマンド
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="rangeType"></param>
        /// <returns></returns>
        private bool CalibrationPreparation(int ch, RangeType rangeType)
        {
            // The four writes go in a fixed order, and the first failure stops the rest, leaving
            // any earlier writes in place on the device.
            CommunicationManager.CommunicationManager comMa = Framework.Instance.CommunicationManager;
            string registerId;

            // ① フィルタ使用(0x01)
            registerId = string.Format("FREQ_FLT_CH{0}", ch);
            byte valueData = (byte)Commons.Const.ON_VALUE;  //ON
            if (comMa.ParseAndWriteRegister(registerId, valueData) == false)
            {
                return false;
            }

            // ② 周波数指定(0x02)
            registerId = string.Format("FREQ_CH{0}", ch);
            valueData = Const.FREQ_VALUE_COMMON;
            if (comMa.ParseAndWriteRegister(registerId, valueData) == false)
            {
                return false;
            }

            // ③ 入力情報(0x03)
            registerId = string.Format("IN_CH{0}", ch);
            // Each of the 13 RangeType members has an entry, so this lookup succeeds for any
            // declared member.
            valueData = CalibrationInputDic[rangeType];
            if (comMa.ParseAndWriteRegister(registerId, valueData) == false)
            {
                return false;
            }

            // ④ ブリーダーリレー(0x05)
            registerId = string.Format("BSL_CH{0}", ch);
            valueData = (byte)Commons.Const.OFF_VALUE;  //OFF
            if (comMa.ParseAndWriteRegister(registerId, valueData) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 校正処理コマンド（ゼロ校正/フル校正/演算実行）
        /// </summary>
        /// <param name="ch">処理対象CH</param>
        /// <param name="rangeType">処理対象レンジ</param>
        /// <param name="calType">校正種別</param>
        /// <returns>true:成功/false:エラー</returns>
        private bool CalibrationProc(int ch, RangeType rangeType, CalibrationType calType)
        {
            // The command mask and target status are chosen by calType, with the Zero pair as the
            // default; ch must be a BitDic key, 1 to 8.
            CommunicationManager.CommunicationManager comMa = Framework.Instance.CommunicationManager;

            uint cmd = BitDic[ch].Zero;
            int target = (int)CalibrationProgressState.ZeroCalFinished;

            // 確認対象を校正種別で切り分け
            if (calType == CalibrationType.Full)
            {
                cmd = BitDic[ch].Full;
                target = (int)CalibrationProgressState.FullCalFinished;
            }
            else if (calType == CalibrationType.Calc)
            {
                cmd = BitDic[ch].Calc;
                target = (int)CalibrationProgressState.CalcFinished;
            }

            // For channel 1 these become CAL_STS_CH1 and CAL_ERR_CODE_CH1.
            string stateString = RepCh("CAL_STS_CH{0}", ch);
            string codeString = RepCh("CAL_ERR_CODE_CH{0}", ch);

            // cmdを送信
            if (comMa.ParseAndWriteRegister("CALIB_EXEC_AFE", cmd) == false)
            {
                // A failed command write ends the step at once as TaskFailed, without any polling.
                ResultArgs.Status = TaskStatus.TaskFailed;
                return false;
            }

            // 処理開始を待つ
            System.Threading.Thread.Sleep(Framework.Instance.SettingsManager.ToolSettings.Tuning.CalibrationStartDelay);

            // タイムアウトまでの試行回数(切り上げ)
            int checkCount = (int)Math.Ceiling(Framework.Instance.SettingsManager.ToolSettings.Tuning.CalibrationTimeout / (double)CHECK_STATE_INTERVAL);

            // isTimeout stays true unless one of the two break paths below clears it, so running
            // out of polls reports CalibrationTimeOut.
            bool isTimeout = true;  //初期状態はタイムアウトとして抜ける
            byte progress = 0;
            object state;
            // ResultArgs is shared by every step and run, so an error code left by an earlier one
            // is cleared here; otherwise a step that reaches its status at the first poll would
            // be judged by that old code.
            ResultArgs.ErrorCode = CalibrationResultCode.Success;

            // The loop polls at most checkCount times, sleeping 200 ms after each poll. A
            // CalibrationTimeout of 1000 gives 5 polls, and 1100 gives ceil(5.5) = 6. The total
            // wait also includes the start delay above and the time taken by each register read.
            for (int i = 0; i < checkCount; i++)
            {
                // Cancel is checked before each register read, so a cancel pressed mid-step ends
                // the step at the next poll as Canceled.
                if (ScreenManager.ScreenManager.GetAndChangeFlag() == true)
                {
                    // キャンセルされているとき処理終了
                    ResultArgs.Status = TaskStatus.Canceled;
                    return false;
                }

                // CAL_STS_CH1の値がステータスと一致してないか
                if (comMa.ReadAndParseRegister(stateString, out state))
                {
                    // The unboxing cast needs the parsed status to be a boxed byte.
                    progress = (byte)state;
                }
                else
                {
                    ResultArgs.Status = TaskStatus.TaskFailed;
                    return false;
                }

                // 処理完了したら成功
                if (progress == target)
                {
                    isTimeout = false;     //ステータス到達で、タイムアウトはfalseで抜ける
                    break;
                }

                // CAL_ERR_CODE_CH1のゼロ以外は失敗
                if (comMa.ReadAndParseRegister(codeString, out state))
                {
                    // int型の結果をEnum型に変換して保持する
                    ResultArgs.ErrorCode = (CalibrationResultCode)((byte)state);

                    // Success(ゼロ)出ない場合は終了
                    // ErrorCode:5 FullOKのエラーもここで発生する
                    //             その場合FullはOKでもEnum値はError(5)
                    //             が発生する
                    if (ResultArgs.ErrorCode != CalibrationResultCode.Success)
                    {
                        isTimeout = false; //判定対象はあるが、正常終了しない場合で終了するのでtimeoutはfalseで抜ける
                        break;
                    }
                }
                else
                {
                    ResultArgs.Status = TaskStatus.TaskFailed;
                    return false;
                }

                // The sleep runs only when the target was not reached and the error code was
                // Success.
                System.Threading.Thread.Sleep(CHECK_STATE_INTERVAL);
            }

            if (isTimeout == true)
            {   // タイムアウト処理
                ResultArgs.Status = TaskStatus.CalibrationTimeOut;
                return false;
            }

            // A device error also writes the channel's Finish bit; if that write fails, Status
            // becomes TaskFailed. False is returned either way.
            if (ResultArgs.ErrorCode != CalibrationResultCode.Success)
            {
                ResultArgs.Status = TaskStatus.DeviceFailed;
                if (this.WriteFinishCalibration(ch) == false)
                {
                    ResultArgs.Status = TaskStatus.TaskFailed;
                }
                return false;
            }

            return true;
        }


        /// <summary>
        /// 校正結果読出し
        /// </summary>
        /// <param name="ch">処理対象CH</param>
        /// <param name="rangeType">処理対象レンジ</param>
        /// <returns>true:成功/false:エラー</returns>
        private bool ReadCalibrationResult(int ch, RangeType rangeType)
        {
            // ZeroValue の読出し
            if (ReadAndStoreValue(ch, (int)rangeType, CalibrationType.Zero) == false)
            {
                // Zero is read first, and Full is not read if Zero fails; both come from
                // range-specific registers after the Finish command.
                ResultArgs.Status = TaskStatus.TaskFailed;
                return false;
            }

            // Full の読出し
            if (ReadAndStoreValue(ch, (int)rangeType, CalibrationType.Full) == false)
            {
                ResultArgs.Status = TaskStatus.TaskFailed;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 校正完了コマンド
        /// </summary>
        /// <param name="ch">処理対象CH</param>
        /// <returns>true:成功/false:エラー</returns>
        private bool WriteFinishCalibration(int ch)
        {
            // For channel 1 this is 0x01000000, sent through the same CALIB_EXEC_AFE register as
            // the step commands.
            uint cmd = BitDic[ch].Finish;

            if (Framework.Instance.CommunicationManager.ParseAndWriteRegister("CALIB_EXEC_AFE", cmd) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 校正値を読み出して保存する
        /// </summary>
        /// <param name="ch">処理対象CH</param>
        /// <param name="rangeIndex">処理対象レンジ(RangeType)</param>
        /// <param name="type">校正種別</param>
        /// <returns>true:成功/false:エラー</returns>
        private bool ReadAndStoreValue(int ch, int rangeIndex, CalibrationType type)
        {
            object obj;
            string registerId = string.Empty;
            // rangeIndex is the RangeType integer, so the enum order selects the row.
            RangeTypeInfo rangeInfo = RangeInfoArray[rangeIndex];

            if (type == CalibrationType.Zero)
            {
                registerId = rangeInfo.ZeroValueID;
            }
            else
            {
                registerId = rangeInfo.FullValueID;
            }

            registerId = RepCh(registerId, ch);

            // On a failed read, ResultArgs keeps whatever value it held before.
            if (Framework.Instance.CommunicationManager.ReadAndParseRegister(registerId, out obj) == false)
            {
                // 失敗したら値は無視する
                return false;
            }

            if (type == CalibrationType.Zero)
            {
                // The unboxing cast needs the parsed value to be a boxed float.
                ResultArgs.ZeroValue = (float)obj;           //受信した校正値をパースしたデータをClassのメンバーに保管する
            }
            else
            {
                ResultArgs.FullValue = (float)obj;           //受信した校正値
            }

            return true;
        }

        /// <summary>
        /// 校正値を保存する
        /// </summary>
        /// <param name="ch">処理対象CH</param>
        /// <returns>true:成功/false:エラー</returns>
        private bool SaveFixedValue(int ch, RangeType rangeType,DateTime lastUpdate)
        {
            int rangeIndex = (int)rangeType;
            // For Range20mV on channel 1 these are CALB_DAYTIM_20MV1_CH1 and
            // CALB_DAYTIM_20MV2_CH1.
            string idH = RepCh(RangeInfoArray[rangeIndex].TimeIDH, ch);
            string idL = RepCh(RangeInfoArray[rangeIndex].TimeIDL, ch);

            // コマンド送信
            if (Framework.Instance.CommunicationManager.ParseAndWriteRegister("USER_CALIB_WRITE", (Byte)0x01) == false)
            {
                // If USER_CALIB_WRITE fails, nothing else is written and LastUpdate is left
                // unchanged.
                return false;
            }

            // LastUpdate is set before the timestamp write, so it holds the new time even when
            // WriteUnixTime returns false.
            ResultArgs.LastUpdate = lastUpdate;
            return Framework.Instance.CommunicationManager.WriteUnixTime(idH, idL, lastUpdate);
        }

        /// <summary>
        /// プリセットパラメータを設定する
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        private bool WritePresetParameter(int ch, RangeType rangeType)
        {
            return true;
        }

        /// <summary>
        /// 失敗時の処理(画面OFF、終了イベント通知)
        /// </summary>
        private void PostErrorFinished(bool isCancel)
        {
            // With isCancel false, the Status set by the failing step is kept; true overrides it
            // with Canceled.
            if (isCancel)
            {
                ResultArgs.Status = TaskStatus.Canceled;
            }

            // Closes the dialog and then raises the event with the shared ResultArgs;
            // PostIgnoreResult uses the same order.
            ScreenManager.ScreenManager.AbortProgressDialog();  // ダイアログを閉じて処理終了
            CalibrationFinishedHandler?.Invoke(this, ResultArgs);

        }

        /// <summary>
        /// UI上で最終結果を登録しない場合
        /// </summary>
        private void PostIgnoreResult()
        {
            // Ignore marks a run whose values were read but not saved.
            ResultArgs.Status = TaskStatus.Ignore;
            ScreenManager.ScreenManager.AbortProgressDialog();  // ダイアログを閉じて処理終了
            CalibrationFinishedHandler?.Invoke(this, ResultArgs);
        }


        /// <summary>
        /// 校正処理キャンセルボタンからダイアログを閉じる
        /// </summary>
        private void PostCancelInProgress()
        {
            // The flag is raised before the dialog closes so the polling loop stops at its next
            // check. The finished event is not raised here: the step that sees the flag ends
            // through PostErrorFinished, which raises it once with Canceled.
            ScreenManager.ScreenManager.SetCancelFlag(true); // キャンセルフラグオン

            // ダイアログを閉じて処理終了
            ScreenManager.ScreenManager.AbortProgressDialog();

            ResultArgs.Status = TaskStatus.Canceled;

        }

        private string RepCh(string id, int ch)
        {
            // The channel fills the {0} placeholder: CAL_STS_CH{0} with 3 gives CAL_STS_CH3.
            return string.Format(id, ch);
        }


    } // Calibrator
}
