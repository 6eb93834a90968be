/*
 * Holds the device configuration read from and written to the connected unit, along with the tool
 * settings and connection details kept by the tool. Reads go through GetSettings(). It replaces
 * DeviceSettings.Settings, then walks three key tables (time synchronization, analog input per
 * channel, communication) and turns each register into a Settings entry via GetValue and the
 * address-definition Item. Writes go through SetSettings. It first validates every id/value pair
 * with CheckValue, then encodes each pair with TryParse and sends it with SetValue, and finally
 * stamps the connection time. The *Local methods only search DeviceSettings.Settings, so they
 * reflect whatever list was last placed there. ScreenManager's progress dialog and its cancel flag
 * are driven throughout the read and write paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.CommunicationManager;

namespace Welbetor.VZeroSettings.Managers.SettingsManager
{
    /// <summary>
    /// デバイス設定情報の保持するクラス
    /// </summary>
    public class SettingsManager
    {

        #region properties
        /// <summary>
        /// ツール設定の読込み・保存を行うクラス
        /// </summary>
        public ToolSettings ToolSettings { get; set; }

        /// <summary>
        /// デバイス設定の読込み・保存を行うクラス
        /// </summary>
        public DeviceSettings DeviceSettings { get; set; }

        /// <summary>
        /// ファイルから読み込んだデバイス設定の読込み・保存を行うクラス
        /// </summary>
        public DeviceSettings FileDeviceSettings { get; set; }

        /// <summary>
        /// 最終更新時刻
        /// </summary>
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// 通信方法
        /// </summary>
        public string ConnectionMethod { get; set; }

        /// <summary>
        /// 機器名
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// IPアドレス
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// ID
        /// </summary>
        public string UserID { get; set; }

        /// <summary>
        /// パスワード
        /// </summary>
        public string Password { get; set; }

        #endregion

        #region constructer

        /// <summary>
        /// 設定情報保持クラスのコンストラクタ
        /// </summary>
        public SettingsManager()
        {
            // Called from the constructor body, after every field initializer has run. At that
            // point TWICE_TARGET_DEFINITION is already populated and mTwiceTargetIdList is an
            // empty list ready to be filled.
            Initialize();
        }

        #endregion

        #region private fields
        /// <summary>
        /// 機器設定：その他の設定情報のキーのリスト
        /// keyにデータID、値にリスト表示順をもたせる　通信設定以外の送信時は0を含む通信設定以外と分ける
        /// </summary>
        private readonly Dictionary<string, int> mCommunicationSettingsKeys = new Dictionary<string, int>()
        {
            {"Settings.Communication.VZTag", 0},
            {"Settings.Communication.Read.UserID", 0},
            {"Settings.Communication.Read.Password", 0},
            {"Settings.Communication.Read.Port1IPAddr1", 0},
            {"Settings.Communication.Read.Port1IPAddr2", 0},
            {"Settings.Communication.Read.Port1IPAddr3", 0},
            {"Settings.Communication.Read.Port1IPAddr4", 0},
            {"Settings.Communication.Read.SubNet1", 0},
            {"Settings.Communication.Read.SubNet2", 0},
            {"Settings.Communication.Read.SubNet3", 0},
            {"Settings.Communication.Read.SubNet4", 0},
            {"Settings.Communication.Read.DefGateway1", 0},
            {"Settings.Communication.Read.DefGateway2", 0},
            {"Settings.Communication.Read.DefGateway3", 0},
            {"Settings.Communication.Read.DefGateway4", 0},
            {"Settings.Communication.Read.Port2IPAddr1", 0},
            {"Settings.Communication.Read.Port2IPAddr2", 0},
            {"Settings.Communication.Read.Port2IPAddr3", 0},
            {"Settings.Communication.Read.Port2IPAddr4", 0},
            {"Settings.Communication.Read.PermissionMode", 0},
            {"Settings.Communication.Read.Permission1IP1", 0},
            {"Settings.Communication.Read.Permission1IP2", 0},
            {"Settings.Communication.Read.Permission1IP3", 0},
            {"Settings.Communication.Read.Permission1IP4", 0},
            {"Settings.Communication.Read.Permission2IP1", 0},
            {"Settings.Communication.Read.Permission2IP2", 0},
            {"Settings.Communication.Read.Permission2IP3", 0},
            {"Settings.Communication.Read.Permission2IP4", 0},
            {"Settings.Communication.Read.Permission1MAC1", 0},
            {"Settings.Communication.Read.Permission1MAC2", 0},
            {"Settings.Communication.Read.Permission1MAC3", 0},
            {"Settings.Communication.Read.Permission1MAC4", 0},
            {"Settings.Communication.Read.Permission1MAC5", 0},
            {"Settings.Communication.Read.Permission1MAC6", 0},
            {"Settings.Communication.Read.Permission2MAC1", 0},
            {"Settings.Communication.Read.Permission2MAC2", 0},
            {"Settings.Communication.Read.Permission2MAC3", 0},
            {"Settings.Communication.Read.Permission2MAC4", 0},
            {"Settings.Communication.Read.Permission2MAC5", 0},
            {"Settings.Communication.Read.Permission2MAC6", 0},
            {"Settings.Communication.Read.DHCP", 0},
            {"Settings.Communication.Read.SetPort", 0},
            {"Settings.Communication.EthernetFirmUpdate", 0},
            {"Settings.Communication.Read.UsbTypeC", 1}
        };

        /// <summary>
        /// 機器設定：時刻合わせ設定情報のキーのリスト
        /// keyにデータID、値にリスト表示順をもたせる　通信設定以外の送信時は0を含む通信設定以外と分ける
        /// </summary>
        private readonly Dictionary<string, int> mTimeSynchronizationSettingsKeys = new Dictionary<string, int>()
        {
            {"Settings.TimeSynchronization.ConnectionType", 0},
            {"Settings.TimeSynchronization.TimeSynchronizationDestination", 0},
            {"Settings.TimeSynchronization.TimeAcquisitionInterval", 0}
        };

        /// <summary>
        /// 機器設定：アナログ入力設定情報のキーのリスト
        /// keyにデータID、値にリスト表示順をもたせる、通信設定以外の送信時は0を含む通信設定以外と分ける
        /// </summary>
        private readonly Dictionary<string, int> mAnalogInputSettingsKeys = new Dictionary<string, int>()
        {
            {"Settings.AnalogInput.Type", 0},
            {"Settings.AnalogInput.Tag", 0},
            {"Settings.AnalogInput.Range.Max", 0},
            {"Settings.AnalogInput.Range.Min", 0},
            {"Settings.AnalogInput.Scale.Max", 0},
            {"Settings.AnalogInput.Scale.Min", 0},
            {"Settings.AnalogInput.Scale.DotPosition", 0},
            {"Settings.AnalogInput.BSL", 0},
            {"Settings.AnalogInput.Unit", 0},
            {"Settings.AnalogInput.Average.Filter", 0},
            {"Settings.AnalogInput.Average.Tap", 0},
            {"Settings.AnalogInput.IIR.Filter", 0},
            {"Settings.AnalogInput.IIR.Weight", 0},
            {"Settings.AnalogInput.Bias", 0},
            {"Settings.AnalogInput.Frequency.Filter", 0},
            {"Settings.AnalogInput.Frequency", 0},
            {"Settings.AnalogInput.RJC", 1},
            {"Settings.AnalogInput.ERJC", 1}
        };

        ///  <summary>
        /// グローバルデータの単体IDのチャンネルステータスのリスト
        /// </summary>
        private readonly List<string> mChStatusID = new List<string>() {"STS_CH1","STS_CH2","STS_CH3","STS_CH4","STS_CH5","STS_CH6","STS_CH7","STS_CH8" };

        /// <summary>
        /// グローバルデータの単体IDチャンネルTagのリスト
        /// </summary>
        private readonly List<string> mUTF16StringDataIdList = new List<string>() { "VZ_TAG", "CH1_TAG", "CH2_TAG", "CH3_TAG", "CH4_TAG", "CH5_TAG", "CH6_TAG", "CH7_TAG", "CH8_TAG" };

        /// <summary>
        /// グローバルデータの2つセットアップの片方のID
        /// </summary>
        private List<string> TWICE_TARGET_DEFINITION = new List<string>() { "SH_CH", "SL_CH", "RH_CH", "RL_CH" };

        /// <summary>
        /// グローバルデータの2つセットアップの両方のIDのリスト
        /// </summary>
        private List<string> mTwiceTargetIdList = new List<string>();

        /// <summary>
        /// チャンネルに対応したチャンネルタグのID辞書
        /// </summary>
        private readonly Dictionary<int, string> mChTagDic = new Dictionary<int, string>()
        {
            {1, "CH1_TAG"},
            {2, "CH2_TAG"},
            {3, "CH3_TAG"},
            {4, "CH4_TAG"},
            {5, "CH5_TAG"},
            {6, "CH6_TAG"},
            {7, "CH7_TAG"},
            {8, "CH8_TAG"}
        };

        /// <summary>
        /// チャンネルに対応したチャンネルステータスのID辞書
        /// </summary>
        private Dictionary<int, string> mChStatusIDDic = new Dictionary<int, string>()
        {
            {1,"IN_CH1" },
            {2,"IN_CH2" },
            {3,"IN_CH3" },
            {4,"IN_CH4" },
            {5,"IN_CH5" },
            {6,"IN_CH6" },
            {7,"IN_CH7" },
            {8,"IN_CH8" },

        };
        #endregion

        #region private methods

        /// <summary>
        /// ツール設定クラスがnullの場合初期化する。
        /// 機器設定クラスを初期化する。
        /// 2つセットアップは片方のIDから両方のIDのリストを取得する。
        /// </summary>
        private void Initialize()
        {
            // Tool settings come from a copy kept in the temp folder. If TryLoad fails for any
            // reason, such as a missing or unreadable file, defaults are built and written there
            // so a later start can load them.
            ToolSettings toolSettingsTmp;
            // Const here resolves to the nested SettingsManager.Const class, which gives
            // ToolSettings.yvts. That shadowing is why the channel count below has to be written
            // as Commons.Const.ChannelMax.
            string toolSettingsPath = Path.Combine(Util.GetTempPath(), Const.Path.FileName);

            //tmpフォルダからの読み込みに失敗したら、新規作成してtmpフォルダに保存する
            if (ToolSettings.TryLoad(toolSettingsPath, out toolSettingsTmp))
            {
                this.ToolSettings = toolSettingsTmp;
            }
            else
            {
                this.ToolSettings = new ToolSettings();
                // The TrySave result is not checked. If writing fails, the defaults exist only in
                // memory and are rebuilt on the next start.
                this.ToolSettings.TrySave(toolSettingsPath);
            }

            // Starts with a fresh DeviceSettings; GetSettings() replaces its Settings list
            // wholesale when the device is read.
            this.DeviceSettings = new DeviceSettings();


            // Builds every per-channel ID that SetSettings writes a second time, with channel
            // outer and prefix inner: SH_CH1, SL_CH1, RH_CH1, RL_CH1, SH_CH2 and so on, four IDs
            // per channel. Initialize runs once per instance, so the list is not duplicated.
            for (int ch = 1; ch <= Commons.Const.ChannelMax; ch++)
            {
                foreach(var targetDef in TWICE_TARGET_DEFINITION)
                {
                    mTwiceTargetIdList.Add(targetDef + ch);
                }
            }

        }
        #endregion

        #region Communication


        /// <summary>
        /// 機体から値を取得する。
        /// IDのNullチェック
        /// IDのアドレス定義チェック
        /// アドレスからデータを読込み
        /// nullチェック
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool GetValue(string id, out byte[] value)
        {
            // value is null on every false return, so callers must check the result before using
            // it. The hub is fetched once and used for both the definition lookup and the register
            // read.
            value = null;
            var communicationHub = Framework.Instance.CommunicationManager;

            //idのnullチェック
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            //アドレスに存在するかチェック
            if (communicationHub.AddressDefinition.GetItem(id) == null)
            {
                return false;
            }

            //機体からデータ読込
            List<byte> valueTemp = new List<byte>();

            // ReadRegister assigns valueTemp through its out parameter, replacing the empty list
            // created above. A read failure returns false without inspecting it.
            if (!communicationHub.ReadRegister(id, out valueTemp))
            {
                //読込み失敗
                return false;
            }

            value = valueTemp.ToArray();

            return true;

        }

        /// <summary>
        /// 機器に値を設定する。
        /// Idがnullならfaluse
        /// アドレス定義リストになければfalse
        /// 読込んだ値変換できない場合にfalseと理由返す
        /// データをデバイスに送信した際にfalseと理由返す
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool SetValue(string id, string value, out string error)
        {
            // error stays empty when the ID is blank or missing from the address definition. A
            // false result with an empty error therefore means the ID itself was rejected rather
            // than the value.
            error = string.Empty;
            var communicationHub = Framework.Instance.CommunicationManager;

            // Idがnullならfaluse
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            // アドレス定義リストになければfalse
            Item item = communicationHub.AddressDefinition.GetItem(id);

            if (item == null)
            {
                return false;
            }

            //型変換
            List<byte> data;

            // TryParse fills error with the range or format message, and on failure nothing is
            // sent to the device.
            if (!TryParse(item, value, out data, out error))
            {
                return false;
            }

            //データ送信
            if (!communicationHub.WriteRegister(id, data))
            {
                // On a write failure the error text is built from the ID itself, so the caller can
                // tell which register was refused.
                error = string.Format("{0} 送信失敗", id);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 機器に値を設定する前に値をチェックする。
        /// Idがnullならfaluse
        /// アドレス定義リストになければfalse
        /// 読込んだ値変換できない場合にfalseと理由返す
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool CheckValue(string id, string value, out string error)
        {
            // Runs the same ID, definition and conversion checks as SetValue but stops before
            // WriteRegister. SetSettings calls it on every pair first, so one invalid value aborts
            // the whole batch before anything is written.
            error = string.Empty;
            var communicationHub = Framework.Instance.CommunicationManager;

            // Idがnullならfaluse
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            // アドレス定義リストになければfalse
            Item item = communicationHub.AddressDefinition.GetItem(id);

            if (item == null)
            {
                return false;
            }

            //型変換
            List<byte> data;

            if (!TryParse(item, value, out data, out error))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Itemの内容に従って文字列から値に変換
        /// </summary>
        /// <param name="item"></param>
        /// <param name="valueString"></param>
        /// <param name="resultData"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool TryParse(Item item, string valueString, out List<byte> resultData, out string error)
        {
            // Converts valueString into the bytes of the register described by item. Numeric types
            // are range-checked against item.LowerLimit and item.UpperLimit and packed with
            // BitConverter; strings are encoded and padded to their register size.
            error = string.Empty;
            resultData = null;
            byte[] byteArray = null;

            object valueObject = null;

            // DataType holds .NET type names such as Int16 or Single. Each case parses with the
            // matching T, so the boxed result can be unboxed with that same type in the
            // BitConverter call.
            switch (item.DataType)
            {
                case "SByte":
                    {
                        if (TryParseFromValueStringToValueObject<sbyte>(item, valueString, out valueObject, out error))
                        {
                            // BitConverter.GetBytes has no sbyte overload, so the value widens to
                            // the Int16 overload and two bytes are produced; for example, -1 gives
                            // FF FF.
                            byteArray = BitConverter.GetBytes((sbyte)valueObject);
                        }
                        else
                        {
                            return false;
                        }
                        break;
                    }

                case "Int16":
                    {
                        if (TryParseFromValueStringToValueObject<Int16>(item, valueString, out valueObject, out error))
                        {
                            byteArray = BitConverter.GetBytes((Int16)valueObject);
                        }
                        else
                        {
                            return false;
                        }
                        break;
                    }


                case "Int32":
                    {
                        if (TryParseFromValueStringToValueObject<Int32>(item, valueString, out valueObject, out error))
                        {
                            byteArray = BitConverter.GetBytes((int)valueObject);
                        }
                        else
                        {
                            return false;
                        }
                        break;

                    }


                case "Byte":
                    {
                        if (TryParseFromValueStringToValueObject<byte>(item, valueString, out valueObject, out error))
                        {
                            // byte also widens to the Int16 overload, so 5 gives the two bytes 05
                            // 00 on a little-endian machine before any reversal.
                            byteArray = BitConverter.GetBytes((byte)valueObject);
                        }
                        else
                        {
                            return false;
                        }
                        break;

                    }


                case "UInt16":
                    {
                        if (TryParseFromValueStringToValueObject<UInt16>(item, valueString, out valueObject, out error))
                        {
                            byteArray = BitConverter.GetBytes((UInt16)valueObject);
                        }
                        else
                        {
                            return false;
                        }
                        break;

                    }


                case "UInt32":
                    {
                        if (TryParseFromValueStringToValueObject<UInt32>(item, valueString, out valueObject, out error))
                        {
                            byteArray = BitConverter.GetBytes((UInt32)valueObject);
                        }
                        else
                        {
                            return false;
                        }
                        break;
                    }

                case "Single":
                    {
                        if (TryParseFromValueStringToValueObject<Single>(item, valueString, out valueObject, out error))
                        {
                            byteArray = BitConverter.GetBytes((Single)valueObject);
                        }
                        else
                        {
                            return false;
                        }
                        break;
                    }

                case "Double":
                    {
                        if (TryParseFromValueStringToValueObject<Double>(item, valueString, out valueObject, out error))
                        {
                            byteArray = BitConverter.GetBytes((Double)valueObject);
                        }
                        else
                        {
                            return false;
                        }
                        break;
                    }

                case "String":
                    {
                        // Strings bypass the generic range check. Their limit is a byte length,
                        // checked in TryParseFromStringtoValueByteArray.
                        if (!TryParseFromStringtoValueByteArray(item, valueString, out byteArray, out error))
                        {
                            return false;
                        }
                        break;
                    }
            }

            // BitConverter follows the machine's byte order, so when the device expects big-endian
            // data the numeric bytes are reversed. For example, Int16 258 goes from 02 01 to 01 02
            // on a little-endian PC. Strings are left alone because they are byte sequences, not
            // multi-byte numbers.
            if (Util.IsBigEndianData && item.DataType != "String")
            {
                Array.Reverse(byteArray);
            }

            // SetValue hands resultData straight to WriteRegister.
            resultData = new List<byte>(byteArray);

            return true;
        }

        /// <summary>
        /// アイテムの整数値の範囲を確認して文字列から値に変換する
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item"></param>
        /// <param name="valueString"></param>
        /// <param name="data"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool TryParseFromValueStringToValueObject<T>(Item item, string valueString, out object data, out string error)
            where T : IComparable
        {
            // Both limits and the value are parsed with the same TypeDescriptor converter for T,
            // so the limits in the address definition must be text that this converter accepts.
            error = string.Empty;
            data = null;
            T value = default(T);

            //範囲チェック

            try
            {
                var converter = TypeDescriptor.GetConverter(typeof(T));

                if (converter != null)
                {
                    // Any parse failure here, whether of a limit or of the user's value, throws
                    // and lands in the catch, so an unparsable limit is also reported as an
                    // invalid format.
                    T upperValue = (T)converter.ConvertFromString(item.UpperLimit);
                    T lowerValue = (T)converter.ConvertFromString(item.LowerLimit);
                    value = (T)converter.ConvertFromString(valueString);

                    // Bounds are inclusive. With LowerLimit "0" and UpperLimit "100" for Int16,
                    // "100" passes, "101" gives InvalidValue, and "abc" throws and gives
                    // InvalidFormat.
                    if (value.CompareTo(lowerValue) < 0 || value.CompareTo(upperValue) > 0)
                    {
                        error = Framework.GetString("Common.Message.InvalidValue");
                        return false;
                    }
                }


            }
            catch
            {
                error = Framework.GetString("Common.Message.InvalidFormat");
                return false;
            }

            // data is the boxed T, which TryParse unboxes with the same type.
            data = value;

            return true;
        }

        /// <summary>
        /// 文字列データをアイテムの設定に合わせてバイトデータに変換する
        /// </summary>
        /// <param name="item"></param>
        /// <param name="valueString"></param>
        /// <param name="data"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool TryParseFromStringtoValueByteArray(Item item, string valueString, out byte[] data, out string error)
        {
            error = string.Empty;
            // Only the IDs in mUTF16StringDataIdList are stored as UTF-16 (two bytes per
            // character). All other strings are ASCII.
            bool isASCII = mUTF16StringDataIdList.FindIndex(n => n == item.ID) == -1;
            // For strings, item.UpperLimit holds the register size in bytes, not a value limit.
            // int.Parse throws here if it is not an integer, and that exception is not caught in
            // this method.
            int stringSize = int.Parse(item.UpperLimit);
            data = new byte[33];
            byte[] stringData = null;

            //範囲チェック

            if (isASCII)
            {
                stringData = System.Text.Encoding.ASCII.GetBytes(valueString);
            }
            else
            {
                stringData = System.Text.Encoding.Unicode.GetBytes(valueString);
            }

            // The limit counts encoded bytes, so a UTF-16 tag holds half as many characters. With
            // a size of 16, "ABCDEFGH" (16 bytes) fits, but nine characters (18 bytes) are
            // rejected.
            if (stringData.Length > stringSize)
            {
                error = Framework.GetString("Common.Message.InvalidValue");
                return false;
            }

            //領域確保
            Array.Copy(stringData, data, stringData.Length);

            // Resizing pads the encoded text with zero bytes up to stringSize. For example, "ABC"
            // in UTF-16 with size 16 becomes six text bytes followed by ten zeros; GetSettings(id,
            // ...) later passes the decoded text through Util.TrimEnd0.
            Array.Resize(ref data, stringSize);

            return true;
        }

        /// <summary>
        /// 機器から変更確認情報を取得する。
        /// 機器から時刻情報を取得し、Unix形式に変換保存する。
        /// </summary>
        /// <returns></returns>
        public bool GetLastConnectedTime()
        {
            // The initial DateTime.Now is only a placeholder, because ReadUnixTime assigns time
            // through its out parameter.
            DateTime time = DateTime.Now;

            // The timestamp is read from the CNNT_TIME1 and CNNT_TIME2 registers, the same pair
            // SetSettings writes after a successful send. On failure, LastConnectedTime keeps its
            // old value.
            if (Framework.Instance.CommunicationManager.ReadUnixTime("CNNT_TIME1", "CNNT_TIME2", out time))
            {
                this.DeviceSettings.LastConnectedTime = Util.ConvertToUnixTimeValue(time);
                return true;
            }

            return false;
        }

        /// <summary>
        /// シリアル番号を取得
        /// </summary>
        /// <returns></returns>
        public bool GetSerial()
        {
            // The serial number register is decoded as ASCII and stored on DeviceSettings; nothing
            // is stored if the read fails.
            string serialName = "SERIAL_NO";
            List<byte> serialListByte = new List<byte>();

            if (Framework.Instance.CommunicationManager.ReadRegister(serialName, out serialListByte))
            {
                string ConvertedString = System.Text.Encoding.ASCII.GetString(serialListByte.ToArray());

                //変換を終了するとき、TrimEnd(new char[] { '\0' })メソッドを使用して、保存されたデータ内の余分なnullバイトを削除しないと、エラーが発生します。「データ・メッセージが無効です。」
                ConvertedString = Util.TrimEnd0(ConvertedString);

                this.DeviceSettings.SerialNumber = ConvertedString;

                return true;
            }


            return false;
        }

        /// <summary>
        /// 機器設定情報の取得
        /// アイテムIDを指定して取得
        /// すべてのパラメータを保存する
        /// </summary>
        /// <returns></returns>
        public bool GetSettings()
        {

            // Reads everything in a fixed order: time synchronization, analog input, then
            // communication. The settings list is replaced before the first read, so a failure
            // part-way leaves only the entries read so far and the previous list is gone.
            ScreenManager.ScreenManager.ShowProgressDialog(false, (string)Framework.GetResource("ConnectDialog.ParameterGetting"), null, ScreenManager.ScreenManager.CancelButtonMode.ShowAll);

            // 設定情報呼び出し
            DeviceSettings.Settings = new List<Settings>();

            //時刻調整の設定を取得
            if (!GetTimeSynchronizationSettings())
            {
                return false;
            }

            // 40 marks the end of time synchronization. GetAnalogInputSettings then advances the
            // bar itself from 40 towards 90.
            ScreenManager.ScreenManager.UpdateProgressDialog(40, (string)Framework.GetResource("ConnectDialog.ParameterGetting"));

            //アナログ入力の設定を取得
            if (!GetAnalogInputSettings())
            {
                return false;
            }

            ScreenManager.ScreenManager.UpdateProgressDialog(90, (string)Framework.GetResource("ConnectDialog.ParameterGetting"));

            //通信の設定を取得
            if (!GetCommunicationSettings())
            {
                return false;
            }

            ScreenManager.ScreenManager.UpdateProgressDialog(100, (string)Framework.GetResource("ConnectDialog.ParameterGetting"));

            // Entries are ordered by the Order values from the key tables. Most are 0, while
            // UsbTypeC, RJC and ERJC carry 1 and move after them. List.Sort is not stable, so
            // entries with equal Order may not keep their read order.
            DeviceSettings.Settings.Sort(delegate(Settings a, Settings b) { return a.Order.CompareTo(b.Order); });

            return true;
        }

        /// <summary>
        /// 機器に設定する前に値を確認してから設定情報を一意識別するIDの値のリストを受取設定する
        /// すべてのパラメータを設定する
        /// </summary>
        /// <param name="idValuePairList"></param>
        /// <param name="isNeedEtherSW"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool SetSettings(List<KeyValuePair<string, string>> idValuePairList, bool isNeedEtherSW, out string error)
        {
            // Selects the pairs whose ID is one of the per-channel IDs built in Initialize, such
            // as SH_CH1 or RL_CH3. The query is evaluated lazily when the second loop runs.
            var twiceTargetIdValuePairList = idValuePairList.Where(o => mTwiceTargetIdList.Contains(o.Key));

            // Sets the progress granularity: one 5% step per scopeAll + 1 writes. With 200 pairs
            // and 32 twice IDs, scopeAll is 232 / 20 = 11, so the bar moves after every 12th
            // write. The count uses the whole twice ID list, not only the pairs that match.
            int scopeAll = (idValuePairList.Count + mTwiceTargetIdList.Count) / 20; //通信のサイズ感
            int Scope = 0;
            int BarPosition = 0;

            error = string.Empty;

            ScreenManager.ScreenManager.ShowProgressDialog(false, (string)Framework.GetResource("ConnectDialog.ParameterSetting"), null, ScreenManager.ScreenManager.CancelButtonMode.ShowAll);

            foreach (KeyValuePair<string, string> data in idValuePairList)
            {
                // Every pair is validated before anything is written, so one bad value leaves the
                // device untouched. The error from CheckValue is returned as is.
                if (!CheckValue(data.Key, data.Value, out error))
                    return false;
            }

            //通常の通信
            foreach (KeyValuePair<string, string> data in idValuePairList)
            {
                // Pairs are written in the caller's list order. A failed write closes the dialog
                // and stops, and the earlier writes stay applied on the device.
                if (!SetValue(data.Key, data.Value, out error))
                {
                    ScreenManager.ScreenManager.AbortProgressDialog();
                    return false;
                }

                Scope++;

                // Scope counts writes since the last bar step, and resetting it keeps the step
                // size constant across both loops.
                if (Scope > scopeAll)
                {
                    BarPosition += 5;
                    ScreenManager.ScreenManager.UpdateProgressDialog(BarPosition, (string)Framework.GetResource("ConnectDialog.ParameterSetting"));
                    Scope = 0;
                }

                // When GetAndChangeFlag returns true, the batch stops with the cancel message;
                // registers written so far stay written.
                if (ScreenManager.ScreenManager.GetAndChangeFlag())
                {
                    error = Framework.GetString("SettingsScreen.CancelMessage");
                    return false;
                }
            }

            //Sampleのため、Fset,Rset行のみに処理を実行する。
            foreach (KeyValuePair<string, string> data in twiceTargetIdValuePairList)
            {
                // IDs from the twice list that appear in the input are written a second time with
                // the same values, after the full pass above.
                if (!SetValue(data.Key, data.Value, out error))
                {
                    ScreenManager.ScreenManager.AbortProgressDialog();
                    return false;
                }

                Scope++;

                if (Scope > scopeAll)
                {
                    BarPosition += 5;
                    ScreenManager.ScreenManager.UpdateProgressDialog(BarPosition, (string)Framework.GetResource("ConnectDialog.ParameterSetting"));
                    Scope = 0;
                }

                if (ScreenManager.ScreenManager.GetAndChangeFlag())
                {
                    error = Framework.GetString("SettingsScreen.CancelMessage");
                    return false;
                }
            }

            // 設定情報を送信し終えたあと機器の時刻情報を更新する 
            DateTime time = DateTime.Now;
            // The in-memory LastConnectedTime is updated before the write, so it changes even when
            // WriteUnixTime fails.
            DeviceSettings.LastConnectedTime = Util.ConvertToUnixTimeValue(time);
            // The timestamp is sent only after every setting was sent, and GetLastConnectedTime
            // reads back the same register pair.
            if (!Framework.Instance.CommunicationManager.WriteUnixTime("CNNT_TIME1", "CNNT_TIME2", time))
            {
                ScreenManager.ScreenManager.AbortProgressDialog();
                error = Framework.GetString("SettingsScreen.Error.TimeStampUpdateFailed");
                return false;
            }

            if (isNeedEtherSW)
            {
                //ETH_SWをイーサネット再起動に書き変える
                byte ethernetTrigger = 1;
                // Writing 1 to ETH_SW happens last, after the timestamp, and only when the caller
                // requests it through isNeedEtherSW.
                if (!Framework.Instance.CommunicationManager.ParseAndWriteRegister("ETH_SW", ethernetTrigger))
                {
                    ScreenManager.ScreenManager.AbortProgressDialog();
                    error = Framework.GetString("SettingsScreen.Error.UpdateRegisterFailed");
                    return false;
                }
            }

            ScreenManager.ScreenManager.UpdateProgressDialog(100, (string)Framework.GetResource("ConnectDialog.ParameterSetting"));

            return true;
        }

        /// <summary>
        /// 機器の設定情報（通信設定）を取得する
        /// </summary>
        /// <returns></returns>
        public bool GetCommunicationSettings()
        {
            // Each key is mapped to its register ID by GetID, read by GetSettings(id, ...), tagged
            // with its table Order and appended. Any failed read or a cancel stops the loop and
            // returns false.
            var communicationHub = Framework.Instance.CommunicationManager;

            //機器設定情報(通信設定info)の取得
            foreach (KeyValuePair<string, int> setting in mCommunicationSettingsKeys)
            {
                Settings communicationSettings = null;

                if (!GetSettings(communicationHub.GetID(setting.Key), out communicationSettings))
                {
                    return false;
                }

                communicationSettings.Order = setting.Value;

                this.DeviceSettings.Settings.Add(communicationSettings);

                // Cancellation is checked after each key; GetTimeSynchronizationSettings has no
                // such check.
                if (ScreenManager.ScreenManager.GetAndChangeFlag())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 機器の設定情報（時刻合わせ設定）を取得する
        /// </summary>
        /// <returns></returns>
        public bool GetTimeSynchronizationSettings()
        {
            var communicationHub = Framework.Instance.CommunicationManager;

            // 機器設定情報(時刻合わせ設定info)の取得

            foreach (KeyValuePair<string, int> setting in mTimeSynchronizationSettingsKeys)
            {
                Settings timeSynchronizationSettings = null;

                // Follows the same pattern as GetCommunicationSettings for the three time
                // synchronization keys, but without a cancel check between reads.
                if (!GetSettings(communicationHub.GetID(setting.Key), out timeSynchronizationSettings))
                {
                    return false;
                }

                timeSynchronizationSettings.Order = setting.Value;

                this.DeviceSettings.Settings.Add(timeSynchronizationSettings);
            }

            return true;
        }

        /// <summary>
        /// 機器の設定情報（アナログ入力設定）を取得する
        /// </summary>
        /// <returns></returns>
        public bool GetAnalogInputSettings()
        {
            // The bar starts at 40, where GetSettings() left it.
            int readerBarPosition = 40;

            var communicationHub = Framework.Instance.CommunicationManager;

            // With 18 keys, the step is (90 - 40) / 18 = 2 by integer division. The loop therefore
            // ends at 76, and the final update below jumps to 90.
            int progressBarMargin = (90 - readerBarPosition) / mAnalogInputSettingsKeys.Count;

            foreach (KeyValuePair<string, int> setting in mAnalogInputSettingsKeys)
            {
                for (int channel = 1; channel <= Commons.Const.ChannelMax; channel++)
                {
                    Settings analogInputSettings = null;
                    // The ID from GetID is used as a format string with the channel number as
                    // argument 0, so each key is read once per channel from 1 to ChannelMax.
                    if (!GetSettings(string.Format(communicationHub.GetID(setting.Key), channel), out analogInputSettings))
                    {
                        return false;
                    }
                    // Each key produces ChannelMax entries, added key by key, so all channels of
                    // one key sit together in the list.
                    analogInputSettings.Order = setting.Value;
                    this.DeviceSettings.Settings.Add(analogInputSettings);
                }

                if (ScreenManager.ScreenManager.GetAndChangeFlag())
                {
                    return false;
                }

                ScreenManager.ScreenManager.UpdateProgressDialog(readerBarPosition = readerBarPosition + progressBarMargin, (string)Framework.GetResource("ConnectDialog.ParameterGetting"));
            }

            Settings analogInputSamplingSettings = null;
            // Sampling is a single, channel-independent setting read once after the loop. Its
            // Order is not assigned here, so it keeps whatever value the Settings constructor
            // gives.
            if (!GetSettings(communicationHub.GetID("AnalogInput.Sampling"), out analogInputSamplingSettings))
            {
                return false;
            }

            this.DeviceSettings.Settings.Add(analogInputSamplingSettings);

            if (ScreenManager.ScreenManager.GetAndChangeFlag())
            {
                return false;
            }

            ScreenManager.ScreenManager.UpdateProgressDialog(90, (string)Framework.GetResource("ConnectDialog.ParameterGetting"));

            return true;
        }

        /// <summary>
        /// Venus(≧∇≦)ゾのタグを取得
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public bool GetVenusZeroTag(out string tag)
        {
            // Forwards directly to CommunicationManager, so the tag comes from the device rather
            // than from the cached list that GetVenusZeroTagLocal uses.
            tag = string.Empty;

            if (Framework.Instance.CommunicationManager.GetVenusZeroTag(out tag))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 機器設定情報を取得しSettingsに詰める
        /// </summary>
        /// <param name="id"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public bool GetSettings(string id, out Settings settings)
        {
            // Turns one register into a Settings entry: bytes come from GetValue and are decoded
            // according to the Item's DataType. settings is null on every false return.
            settings = null;
            //アドレスを取得
            byte[] value;

            if (!this.GetValue(id, out value))
            {
                return false;
            }

            //デバイスから取得したデータをString型に変換する
            Item item = Framework.Instance.CommunicationManager.AddressDefinition.GetItem(id);

            if (item == null)
            {
                return false;
            }

            string valueString = string.Empty;

            // Strings use the same ASCII or UTF-16 choice as TryParseFromStringtoValueByteArray,
            // so the two must stay in step for a tag to round-trip.
            if (item.DataType == "String")
            {
                bool isASCII = mUTF16StringDataIdList.FindIndex(n => n == item.ID) == -1;

                //マルチバイト文字であるか判定 
                if (isASCII)
                {
                    valueString = System.Text.Encoding.ASCII.GetString(value);
                }
                else
                {
                    valueString = System.Text.Encoding.Unicode.GetString(value);
                }

                // As in GetSerial, the decoded text passes through Util.TrimEnd0, because the
                // register holds the zero padding added on write.
                valueString = Util.TrimEnd0(valueString);

            }
            else
            {

                // Numeric bytes are decoded by Util.ParseByTypename from the DataType name and
                // kept as their ToString() text.
                valueString = Util.ParseByTypename(item.DataType, value).ToString();
            }

            settings = new Settings(item, valueString);
            return true;
        }

        /// <summary>
        /// 機器のタグを取得
        /// </summary>
        /// <returns></returns>
        public string GetVenusZeroTagLocal()
        {
            // Looks only at the cached list and returns null when no VZ_TAG entry has been read.
            return this.DeviceSettings.Settings.Find(n => n.ID == "VZ_TAG")?.Value;
        }

        /// <summary>
        /// 機器のチャンネルの状態の値を返す
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public bool IsChEnabledLocal(int ch)
        {

            // mChStatusIDDic maps 1 to 8 onto IN_CH1 to IN_CH8, and any other ch throws
            // KeyNotFoundException. A channel counts as enabled unless its entry is missing or its
            // value is exactly "0".
            Settings ChStateSetting = this.DeviceSettings.Settings.Find(n => n.ID == (mChStatusIDDic[ch]));

            if (ChStateSetting == null)
            {
                return false;
            }

            if (ChStateSetting.Value == "0")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// チャンネル名を取得
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public string GetChTagLocal(int ch)
        {
            // ch must be 1 to 8 for the mChTagDic lookup. A missing entry and an empty or null
            // value both come back as an empty string, never null.
            Settings chTagSetting = this.DeviceSettings.Settings.Find(n => n.ID == mChTagDic[ch]);

            if (chTagSetting == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(chTagSetting.Value))
            {
                return string.Empty;
            }

            return chTagSetting.Value;
        }

        /// <summary>
        /// IDが一致する設定情報を検索する
        /// </summary>
        public Settings FindSettingByIDLocal(string ID)
        {
            // Returns the first cached entry with that ID, or null.
            return this.DeviceSettings.Settings.Find(n => (n.ID == ID));
        }

        /// <summary>
        /// 設定ファイル（*.yvds）をインポートする
        /// </summary>
        /// <returns></returns>
        public bool LoadSettingsFromFile(string path)
        {
            DeviceSettings deviceSettings = new DeviceSettings();
            // FileDeviceSettings is replaced at the start of every call, so after a failed load it
            // holds a fresh object instead of the previous file's data.
            FileDeviceSettings = new DeviceSettings();

            if (DeviceSettings.TryLoad(path, out deviceSettings))
            {
                FileDeviceSettings.DeviceSettingsGeneral = deviceSettings.DeviceSettingsGeneral;
                FileDeviceSettings.LastConnectedTime = deviceSettings.LastConnectedTime;
                foreach (Settings setting in deviceSettings.Settings)
                {
                    // Each stored setting is rebuilt from the current address definition with the
                    // file's value text. A single ID that the definition does not know fails the
                    // whole import.
                    Item item = Framework.Instance.CommunicationManager.AddressDefinition.GetItem(setting.ID);
                    if (item == null)
                    {
                        Framework.Instance.LogManager.DebugLog("アドレス定義と読み出しデータの不一致");
                        // FileDeviceSettings keeps the entries added before the unknown ID.
                        return false;
                    }
                    FileDeviceSettings.Settings.Add(new Settings(item, setting.Value));
                }

                // Settings present on the device but absent from the file are filled in from
                // DeviceSettings. The same Settings objects are added, so both lists then refer to
                // them.
                foreach (var setting in this.DeviceSettings.Settings)
                {
                    if (FileDeviceSettings.Settings.Find(n => (n.ID == setting.ID)) == null)
                    {
                        FileDeviceSettings.Settings.Add(setting);
                    }
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// チャンネルごとのユニットタイプを取得
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public Commons.SignalRange.UnitType GetChUnitTypeLocal(int ch)
        {
            // Starts at None, which is also the result when IN_CH{ch} has not been read.
            Commons.SignalRange.UnitType unitType = Commons.SignalRange.UnitType.None;
            string inChId = string.Format("IN_CH{0}", ch);
            Settings inChSetting = FindSettingByIDLocal(inChId);

            if (inChSetting != null)
            {
                // The IN_CH value is an integer key into SIGNAL_RANGE_DIC. int.Parse or the
                // dictionary lookup throws if the value is not numeric or is not a known range.
                unitType = Commons.Const.SIGNAL_RANGE_DIC[int.Parse(inChSetting.Value)].Range1.Unit;

                if (unitType == Commons.SignalRange.UnitType.Celsius)
                {
                    string unitChId = string.Format("UNIT_CH{0}", ch);
                    var unitChSetting = FindSettingByIDLocal(unitChId);

                    // Only Celsius ranges can turn into Fahrenheit. For ch 3, a Celsius IN_CH3
                    // becomes Fahrenheit when UNIT_CH3 holds the text of Commons.Const.UNIT_F; a
                    // missing UNIT_CH entry leaves Celsius.
                    if (unitChSetting?.Value == Commons.Const.UNIT_F.ToString())
                    {
                        unitType = Commons.SignalRange.UnitType.Fahrenheit;
                    }
                }
            }

            return unitType;
        }

        /// <summary>
        /// デバイスの設定に華氏が含まれているかどうかを取得
        /// </summary>
        /// <param name="deviceSettings"></param>
        public static bool IsContainFUnit(DeviceSettings deviceSettings)
        {
            // Static, so it can check any DeviceSettings, for example FileDeviceSettings. Returns
            // true at the first UNIT_CH entry whose value equals UNIT_F's text, and false when
            // there is none.
            bool isContain = false;

            foreach(var s in deviceSettings.Settings.FindAll(s => s.ID.StartsWith("UNIT_CH")))
            {
                if(s.Value.Equals(Commons.Const.UNIT_F.ToString()))
                {
                    isContain = true;
                    break;
                }
            }

            return isContain;
        }

        #endregion

        #region choe
        /// <summary>
        /// Holds file names local to this class. Inside SettingsManager it hides Commons.Const, so
        /// Const.Path.FileName in Initialize refers here.
        /// </summary>
        public class Const
        {
            public class Path
            {
                public const string FileName = "ToolSettings.yvts";
            }
        }
        #endregion

    }
}
