/*
 * Polls a device's self-diagnosis log, turns its status bit flags into localized problem and
 * remedy entries, and publishes them as ResultList. Start runs a pool task that shows a progress
 * dialog and calls CollectRequest directly, retrying on failure, then leaves the timer running so
 * that each Elapsed tick calls CollectRequest again; Stop halts the timer and empties the
 * published list. CollectRequest reads two blocks of records through ReadData10, starting at two
 * head registers, and joins them. It then tests each record's three status words against the three
 * definition tables, sorts and trims the entries, stores them and raises ListUpdate. The timer's
 * Enabled flag gates every collection, and IsCollectSuccess carries the outcome of the latest call
 * back to Start's retry loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Welbetor.VZeroSettings.Commons;
using Timer = System.Timers.Timer;

namespace Welbetor.VZeroSettings.Managers.TaskManager
{
	/// <summary>
	/// 診断情報収集を行うクラス
	/// </summary>
	public class DiagnosisCollector
	{
		/// <summary>
		/// 診断情報収集完了イベント
		/// </summary>
		public event EventHandler ListUpdate;

		/// <summary>収集タイマ</summary>
		private Timer mCollectTimer;

		/// <summary>診断条件定義</summary>
		private readonly List<ProblemDefinitions> INF1_DEFINITIONS = new List<ProblemDefinitions>
		{
			new ProblemDefinitions(0x00000040, 1, 1008, "SelfDiagnosisControl.Status.CalError", "SelfDiagnosisControl.Action.CalError"),
			new ProblemDefinitions(0x00000080, 1, 1108, "SelfDiagnosisControl.Status.RJCError", "SelfDiagnosisControl.Action.RJCError"),
			new ProblemDefinitions(0x00004000, 2, 1007, "SelfDiagnosisControl.Status.CalError", "SelfDiagnosisControl.Action.CalError"),
			new ProblemDefinitions(0x00008000, 2, 1107, "SelfDiagnosisControl.Status.RJCError", "SelfDiagnosisControl.Action.RJCError"),
			new ProblemDefinitions(0x00400000, 3, 1006, "SelfDiagnosisControl.Status.CalError", "SelfDiagnosisControl.Action.CalError"),
			new ProblemDefinitions(0x00800000, 3, 1106, "SelfDiagnosisControl.Status.RJCError", "SelfDiagnosisControl.Action.RJCError"),
			new ProblemDefinitions(0x40000000, 4, 1005, "SelfDiagnosisControl.Status.CalError", "SelfDiagnosisControl.Action.CalError"),
			new ProblemDefinitions(0x80000000, 4, 1105, "SelfDiagnosisControl.Status.RJCError", "SelfDiagnosisControl.Action.RJCError")
		};

		/// <summary>診断条件定義</summary>
		private readonly List<ProblemDefinitions> INF2_DEFINITIONS = new List<ProblemDefinitions>
		{
			new ProblemDefinitions(0x00000040, 5, 1004, "SelfDiagnosisControl.Status.CalError", "SelfDiagnosisControl.Action.CalError"),
			new ProblemDefinitions(0x00000080, 5, 1104, "SelfDiagnosisControl.Status.RJCError", "SelfDiagnosisControl.Action.RJCError"),
			new ProblemDefinitions(0x00004000, 6, 1003, "SelfDiagnosisControl.Status.CalError", "SelfDiagnosisControl.Action.CalError"),
			new ProblemDefinitions(0x00008000, 6, 1103, "SelfDiagnosisControl.Status.RJCError", "SelfDiagnosisControl.Action.RJCError"),
			new ProblemDefinitions(0x00400000, 7, 1002, "SelfDiagnosisControl.Status.CalError", "SelfDiagnosisControl.Action.CalError"),
			new ProblemDefinitions(0x00800000, 7, 1102, "SelfDiagnosisControl.Status.RJCError", "SelfDiagnosisControl.Action.RJCError"),
			new ProblemDefinitions(0x40000000, 8, 1001, "SelfDiagnosisControl.Status.CalError", "SelfDiagnosisControl.Action.CalError"),
			new ProblemDefinitions(0x80000000, 8, 1101, "SelfDiagnosisControl.Status.RJCError", "SelfDiagnosisControl.Action.RJCError")
		};

		/// <summary>診断条件定義</summary>
		private readonly List<ProblemDefinitions> INF3_DEFINITIONS = new List<ProblemDefinitions>
		{
			new ProblemDefinitions(0x00000001, 0, 3001, "SelfDiagnosisControl.Status.TimeGetError", "SelfDiagnosisControl.Action.TimeGetError"),
			new ProblemDefinitions(0x00000002, 0, 3002, "SelfDiagnosisControl.Status.TimeSyncError", "SelfDiagnosisControl.Action.TimeSyncError"),
			new ProblemDefinitions(0x00000100, 0, 3003, "SelfDiagnosisControl.Status.ParameterError", "SelfDiagnosisControl.Action.ParameterError"),
			new ProblemDefinitions(0x00010000, 0, 3004, "SelfDiagnosisControl.Status.SystemError", "SelfDiagnosisControl.Action.SystemError"),
			new ProblemDefinitions(0x00020000, 0, 3005, "SelfDiagnosisControl.Status.FRAMError", "SelfDiagnosisControl.Action.FRAMError"),
			new ProblemDefinitions(0x00040000, 0, 3006, "SelfDiagnosisControl.Status.AFEError", "SelfDiagnosisControl.Action.AFEError")	
		};

		/// <summary>診断情報収集対象レジスタ</summary>
		private readonly List<TargetRegister> REGISTER_DEFINITIONS = new List<TargetRegister>()
		{
			new TargetRegister("INF1_1","INF1_2","INF1_3","INF_TIME1_1", "INF_TIME1_2"),
			new TargetRegister("INF2_1","INF2_2","INF2_3","INF_TIME2_1", "INF_TIME2_2"),
			new TargetRegister("INF3_1","INF3_2","INF3_3","INF_TIME3_1", "INF_TIME3_2"),
			new TargetRegister("INF4_1","INF4_2","INF4_3","INF_TIME4_1", "INF_TIME4_2"),
			new TargetRegister("INF5_1","INF5_2","INF5_3","INF_TIME5_1", "INF_TIME5_2"),
			new TargetRegister("INF6_1","INF6_2","INF6_3","INF_TIME6_1", "INF_TIME6_2"),
			new TargetRegister("INF7_1","INF7_2","INF7_3","INF_TIME7_1", "INF_TIME7_2"),
			new TargetRegister("INF8_1","INF8_2","INF8_3","INF_TIME8_1", "INF_TIME8_2"),
			new TargetRegister("INF9_1","INF9_2","INF9_3","INF_TIME9_1", "INF_TIME9_2"),
			new TargetRegister("INF10_1","INF10_2","INF10_3","INF_TIME10_1", "INF_TIME10_2"),
			new TargetRegister("INF11_1","INF11_2","INF11_3","INF_TIME11_1", "INF_TIME11_2"),
			new TargetRegister("INF12_1","INF12_2","INF12_3","INF_TIME12_1", "INF_TIME12_2"),
			new TargetRegister("INF13_1","INF13_2","INF13_3","INF_TIME13_1", "INF_TIME13_2"),
			new TargetRegister("INF14_1","INF14_2","INF14_3","INF_TIME14_1", "INF_TIME14_2"),
			new TargetRegister("INF15_1","INF15_2","INF15_3","INF_TIME15_1", "INF_TIME15_2"),
			new TargetRegister("INF16_1","INF16_2","INF16_3","INF_TIME16_1", "INF_TIME16_2"),
			new TargetRegister("INF17_1","INF17_2","INF17_3","INF_TIME17_1", "INF_TIME17_2"),
			new TargetRegister("INF18_1","INF18_2","INF18_3","INF_TIME18_1", "INF_TIME18_2"),
			new TargetRegister("INF19_1","INF19_2","INF19_3","INF_TIME19_1", "INF_TIME19_2"),
			new TargetRegister("INF20_1","INF20_2","INF20_3","INF_TIME20_1", "INF_TIME20_2"),
		};

		/// <summary>診断結果情報リスト</summary>
		public List<DiagnosisResult> ResultList { get; private set; }

		/// <summary>内部管理診断結果情報リスト</summary>
		private List<DiagnosisResult> mResultList = new List<DiagnosisResult>();

		/// <summary>排他用のオブジェクト</summary>
		private object mLockObject = new object();

		/// <summary>
		/// 診断情報収集の成否
		/// </summary>	
		private bool IsCollectSuccess = true;

		/// <summary>
		/// 定数値
		/// </summary>
		private class Const
		{
			/// <summary>診断情報レジスタ1のヘッドレジスタ名</summary>
			public const string HEAD_REGISTER_1ST = "INF_TIME1_1";

			/// <summary>診断情報レジスタ11のヘッドレジスタ名</summary>
			public const string HEAD_REGISTER_2ND = "INF_TIME11_1";

			/// <summary>最大リトライ回数</summary>
			public const int CollectRetryMax = 3;

			/// <summary>リトライ間隔 mS</summary>
			public const int CollectRetrySpan = 100;
		}

		/// <summary>
		/// System.Timers.Timer takes milliseconds, so the configured interval is scaled by MS_TO_S
		/// before it is passed in.
		/// </summary>
		public DiagnosisCollector()
		{
			// 収集タイマ設定
			mCollectTimer = new Timer(Framework.Instance.SettingsManager.ToolSettings.Tuning.UpdateDiagnosisInterval * Commons.Const.MS_TO_S);
			// AutoReset makes Elapsed fire once per interval rather than only once, and each tick
			// runs CollectRequest on a thread-pool thread.
			mCollectTimer.AutoReset = true;
			mCollectTimer.Elapsed += CollectRequest;
			mCollectTimer.Enabled = false;
		}

		/// <summary>
		/// 診断情報収集を開始する
		/// </summary>
		public bool Start()
		{
			// The work runs on a pool task, so Start returns true at once; the caller learns the
			// outcome only through ListUpdate, ResultList or the error message shown below.
			Task.Run(() =>
			{
				int retryCount = 0;
				Managers.ScreenManager.ScreenManager.ShowProgressDialog(false,
																		Framework.GetString("SelfDiagnosisControl.Getting"),
																		null,
																		Managers.ScreenManager.ScreenManager.CancelButtonMode.ShowAll);
				// This must be set before the first CollectRequest call, which returns without
				// reading anything while the timer is disabled; setting Enabled also starts the
				// timer's countdown.
				mCollectTimer.Enabled = true;
				// One first try plus up to CollectRetryMax retries: with CollectRetryMax = 3 there
				// are at most 4 reads, 100 ms apart. The loop stops early on success or when the
				// progress dialog is cancelled.
				do
				{
					// 中断された場合は収集を終了する。
					if (Managers.ScreenManager.ScreenManager.GetAndChangeFlag())
					{
						break;
					}

					// Null arguments are fine here because CollectRequest ignores them; it reports
					// its outcome only by setting IsCollectSuccess.
					CollectRequest(null, null);
					
					if (IsCollectSuccess)
					{
						break;
					}

					// This is reached only after a failed read of either block. The pause comes
					// before the count rises, so the last failed try also waits once more before
					// the loop exits.
					Thread.Sleep(Const.CollectRetrySpan);
					retryCount++;
				} while (retryCount <= Const.CollectRetryMax);

				// retryCount ends above CollectRetryMax only when every try failed; a cancel or a
				// success leaves it at or below the limit, so no error is shown.
				Managers.ScreenManager.ScreenManager.AbortProgressDialog();
				// リトライ回数を超えた場合はエラー
				if (retryCount > Const.CollectRetryMax)
				{
					Util.ShowError(Framework.GetString("SelfDiagnosisControl.GetFailed"));
				}
				// The timer is turned on again whatever the outcome, so periodic collection goes
				// on after a cancel or a failed first collection.
				mCollectTimer.Enabled = true;
				mCollectTimer.Start();
			});

			return true;
		}

		/// <summary>
		/// Stop empties the list object last published in ResultList rather than replacing it, so
		/// any holder of that list sees it empty; ResultList is null until the first successful
		/// collection, hence the null-conditional call.
		/// </summary>
		public void Stop()
		{
			// タイマー停止
			mCollectTimer.Enabled = false;
			mCollectTimer.Stop();

			// リストクリア
			ResultList?.Clear();
		}

		/// <summary>
		/// 診断リクエスト
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CollectRequest(object sender, EventArgs e)
		{
			// タスク停止中であれば処理を行わない
			if (!mCollectTimer.Enabled) return;

			// IsCollectSuccess is reset on each call; either read failure below sets it back to
			// false, and Start's loop reads it right after the call.
			IsCollectSuccess = true;
			var buffer = new List<RegisterValue>(Commons.Const.DiagnosisInfMax);
			var buffer2 = new List<RegisterValue>(Commons.Const.DiagnosisInfMax);

			// 診断情報をFRAMから収集
			if (!ReadData10(Const.HEAD_REGISTER_1ST, out buffer))
			{
				// 一個でも失敗したら作業をやめる
				IsCollectSuccess = false;
				// Returning here leaves ResultList as it was and raises no ListUpdate, so a failed
				// collection never replaces earlier results with a partial list.
				return;
			}
			if (!ReadData10(Const.HEAD_REGISTER_2ND, out buffer2))
			{
				// 一個でも失敗したら作業をやめる
				IsCollectSuccess = false;
				return;
			}

			// The second block's records are appended after the first block's, so indexes past the
			// first block's count address records read from INF_TIME11_1 onward.
			buffer.AddRange(buffer2);
			var resultList = new List<DiagnosisResult>();
			// 各診断結果を解析する
			for (var i = 0; i < Commons.Const.DiagnosisInfMax; i++)
			{
				// The combined list must hold at least DiagnosisInfMax records, because i indexes
				// it directly.
				long time = buffer[i].Time;
				uint inf1 = buffer[i].Inf1;
				uint inf2 = buffer[i].Inf2;
				uint inf3 = buffer[i].Inf3;
				// Every record's time is converted, even for a record whose three words are all
				// zero; such a record adds no entries because no definition bit matches.
				var dateTime = Util.ConvertFromUnixTimeValue(time);


				// Inf1 covers channels 1 to 4 and Inf2 channels 5 to 8, using the same bit
				// pattern, with a Cal bit and the RJC bit one position above it for each channel.
				// For example, Inf1 = 0x000000C0 yields two entries: CH1 Cal (priority 1008) and
				// CH1 RJC (priority 1108).
				foreach (var item in INF1_DEFINITIONS)
				{
					if ((item.ErrorBit & inf1) != 0)
					{
						// Each set bit gives its own entry, so one record can add several results
						// that share a timestamp.
						var info = ConvertToDiagnosisInfo(item);
						info.TimeStamp = dateTime;
						resultList.Add(info);
					}
				}

				foreach (var item in INF2_DEFINITIONS)
				{
					if ((item.ErrorBit & inf2) != 0)
					{
						var info = ConvertToDiagnosisInfo(item);
						info.TimeStamp = dateTime;
						resultList.Add(info);
					}
				}

				// Inf3 definitions all have channel 0, so their text gets no CH prefix.
				foreach (var item in INF3_DEFINITIONS)
				{
					if ((item.ErrorBit & inf3) != 0)
					{
						var info = ConvertToDiagnosisInfo(item);
						info.TimeStamp = dateTime;
						resultList.Add(info);
					}
				}
			}

			// 表示順に整列
			resultList = new List<DiagnosisResult>(resultList.OrderBy(n => n.TimeStamp).ThenByDescending(n => n.Priority));
			// 指定数以上あったらリストを減らす
			// The list runs oldest first, so its tail holds the newest entries that are kept.
			if (resultList.Count > Commons.Const.DiagnosisShowMax)
			{
				// After the sort, entries with the same timestamp run in descending Priority: an
				// Inf3 entry (3001 to 3006) comes ahead of an RJC entry (1101 to 1108), which
				// comes ahead of a Cal entry. With 25 entries and a show limit of 20, GetRange(5,
				// 20) drops the five oldest.
				resultList = resultList.GetRange(resultList.Count - Commons.Const.DiagnosisShowMax, Commons.Const.DiagnosisShowMax);
			}
			// A new list object replaces ResultList on each run, and ListUpdate is raised on
			// whichever thread ran CollectRequest: the Start task or a timer thread.
			ResultList = resultList;
			ListUpdate?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// DiagInfo に変換する
		/// </summary>
		private DiagnosisResult ConvertToDiagnosisInfo(ProblemDefinitions def)
		{
			// Both resource lookups are cast to string. TimeStamp is not set here; the caller
			// assigns it after conversion.
			string problemString = (string)Framework.GetResource(def.ProblemResources);

			string howToString = (string)Framework.GetResource(def.HowToResources);

			// 入力チャンネルによって文字を替える
			if (def.Ch != 0)
			{
				// For example, Ch 3 turns the text into "CH3:" followed by the resource string.
				problemString = "CH" + def.Ch.ToString() + ":" + problemString;
			}

			return new DiagnosisResult()
			{
				ProblemString = problemString,
				HowToString = howToString,
				Priority = def.Priority,
			};
		}

		/// <summary>
		/// データ読み込み
		/// </summary>
		/// <returns></returns>
		private bool ReadData(TargetRegister target, out RegisterValue value)
		{
			// The five named registers are read one at a time, and a uint is taken from the first
			// four bytes of each. The method returns false at the first failed read, leaving value
			// only partly filled.
			value = new RegisterValue();

			if (Framework.Instance.CommunicationManager.ReadRegister(target.Inf1, out List<byte> buffer))
			{
				value.Inf1 = BitConverter.ToUInt32(buffer.ToArray(), 0);
			}
			else
			{
				return false;
			}
			if (Framework.Instance.CommunicationManager.ReadRegister(target.Inf2, out buffer))
			{
				value.Inf2 = BitConverter.ToUInt32(buffer.ToArray(), 0);
			}
			else
			{
				return false;
			}
			if (Framework.Instance.CommunicationManager.ReadRegister(target.Inf3, out buffer))
			{
				value.Inf3 = BitConverter.ToUInt32(buffer.ToArray(), 0);
			}
			else
			{
				return false;
			}
			if (Framework.Instance.CommunicationManager.ReadRegister(target.Time1, out buffer))
			{
				value.Time1 = BitConverter.ToUInt32(buffer.ToArray(), 0);
			}
			else
			{
				return false;
			}
			if (Framework.Instance.CommunicationManager.ReadRegister(target.Time2, out buffer))
			{
				value.Time2 = BitConverter.ToUInt32(buffer.ToArray(), 0);
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// データ読み込み
		/// </summary>
		/// <returns></returns>
		private bool ReadData10(string headId, out List<RegisterValue> valueList)
		{
			// valueList stays null when the block read fails, so callers must check the return
			// value before using it.
			valueList = null;
			var buffer = new List<byte>();

			// 10個まとめて取る
			if (!Framework.Instance.CommunicationManager.ReadRegister(headId,
					(100 * Commons.Const.REG_TO_BYTE), out buffer))
			{
				return false;
			}

			// One read pulls 100 registers of REG_TO_BYTE bytes each, starting at headId, and
			// splits them into 20-byte records, so the record count is 5 * REG_TO_BYTE; with 2
			// bytes per register that is 200 bytes and 10 records.
			valueList = new List<RegisterValue>();
			var bufferArray = buffer.ToArray();

			// データを整理する
			for (var index = 0;
					index < (100 * Commons.Const.REG_TO_BYTE) / 20; index++)
			{
				var value = new RegisterValue();
				// Each record holds five 4-byte fields in the order Time1, Time2, Inf1, Inf2,
				// Inf3, at offsets 0, 4, 8, 12 and 16; record 3 starts at byte 60, and its Inf1
				// sits at bytes 68 to 71.
				var executeIndex = 20 * index;

				// Time1
				var fieldBytes = buffer.GetRange(executeIndex, 4);
				value.Time1 = (uint)Util.ParseByTypename("UInt32", fieldBytes.ToArray());
				executeIndex += 4;

				// Time 2
				fieldBytes = buffer.GetRange(executeIndex, 4);
				value.Time2 = (uint)Util.ParseByTypename("UInt32", fieldBytes.ToArray());
				executeIndex += 4;

				// Inf Header1
				fieldBytes = buffer.GetRange(executeIndex, 4);
				value.Inf1 = (uint)Util.ParseByTypename("UInt32", fieldBytes.ToArray());
				executeIndex += 4;

				// Inf Header2
				fieldBytes = buffer.GetRange(executeIndex, 4);
				value.Inf2 = (uint)Util.ParseByTypename("UInt32", fieldBytes.ToArray());
				executeIndex += 4;

				// Inf Header3
				fieldBytes = buffer.GetRange(executeIndex, 4);
				value.Inf3 = (uint)Util.ParseByTypename("UInt32", fieldBytes.ToArray());
				// This last advance is never read, because the next record's offset is recomputed
				// from 20 * index.
				executeIndex += 4;
				valueList.Add(value);
			}
			return true;
		}

		/// <summary>
		/// 解析対象のレジスタ名称を格納するクラス
		/// </summary>
		private class TargetRegister
		{
			/// <summary>診断結果格納用レジスタ名称 Inf header Inf1</summary>
			public string Inf1;

			/// <summary>診断結果格納用レジスタ名称 Inf header Inf2</summary>
			public string Inf2;

			/// <summary>診断結果格納用レジスタ名称 Inf header Inf3</summary>
			public string Inf3;

			/// <summary>診断結果発生時刻格納用レジスタ名称 LowOrder2Byte</summary>
			public string Time1;

			/// <summary>診断結果発生時刻格納用レジスタ名称 HighOrder2Byte</summary>
			public string Time2;

			/// <summary>
			/// Arguments follow the table's order: the three status-word register names first, then
			/// the time low and high register names.
			/// </summary>
			public TargetRegister(string inf1, string inf2, string inf3, string time1, string time2)
			{
				Inf1 = inf1;
				Inf2 = inf2;
				Inf3 = inf3;
				Time1 = time1;
				Time2 = time2;
			}
		}

		/// <summary>
		/// レジスタから読み出した値を保持するクラス
		/// </summary>
		private class RegisterValue
		{
			/// <summary>Inf1 ビット連結の値</summary>
			public uint Inf1;

			/// <summary>Inf2 ビット連結の値</summary>
			public uint Inf2;

			/// <summary>Inf3 ビット連結の値</summary>
			public uint Inf3;

			/// <summary>Unixtime 下位</summary>
			public uint Time1;

			/// <summary>Unixtime 上位</summary>
			public uint Time2;

			/// <summary>
			/// Unixtimeを8Byteにして返す
			/// </summary>
			public long Time
			{
				get
				{
					// Time1 holds the low half and Time2 the high half; the combine call takes the
					// low-order bytes first, as ReadUnixTime does.
					var timeLow = BitConverter.GetBytes(Time1);
					var timeHigh = BitConverter.GetBytes(Time2);
					return Util.Combine2ByteArrayToInt64(timeLow, timeHigh);
				}
			}
		}

		/// <summary>
		/// 診断条件情報を格納するためのクラス。
		/// </summary>
		private class ProblemDefinitions
		{
			/// <summary>入力チャンネル</summary>
			public int Ch;

			/// <summary>優先度</summary>
			public int Priority;

			/// <summary>エラービット</summary>
			public uint ErrorBit;

			/// <summary>問題や診断結果のリソース名</summary>
			public string ProblemResources;

			/// <summary>対処法のリソース名</summary>
			public string HowToResources;

			/// <summary>
			/// The tables pass the bit, channel, priority, problem key and remedy key in that
			/// order; for example, the first Inf1 entry is bit 0x40, channel 1, priority 1008.
			/// </summary>
			public ProblemDefinitions(uint errorBit, int ch, int priority, string problemSrc, string howToSrc)
			{
				ErrorBit = errorBit;
				Priority = priority;
				ProblemResources = problemSrc;
				HowToResources = howToSrc;
				Ch = ch;
			}
		}
	}
}
