/*
 * Turns the values typed into settings input items into register writes for the device, and keeps
 * dictionaries for comparing values before and after an update. UpdateDeviceSettings first reads
 * each channel's decimal point position from its SDP item, then collects every item's ID and value
 * pairs on the UI thread. It replaces channel values that need a point position with the output of
 * ConvertToIntStringFromFloatString, swaps read IDs for their write IDs, and sends the result
 * through the settings manager. Unless isNeedEtherSW is set, it then reads the settings back from
 * the device. The per-channel ID lists used for conversion are built once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.ScreenManager;
using Welbetor.VZeroSettings.Screens.SettingsScreen;

namespace Welbetor.VZeroSettings.Managers.TaskManager
{
    public class SettingsUpdater
    {
        /// <summary>
        /// ExtractValueList sets this inside the dispatcher lambdas, and UpdateDeviceSettings
        /// passes it on as the error when no pairs come back.
        /// </summary>
        private string mUpdateError;

        /// <summary>
        /// IsCompareReady checks only OriginalValueDic and UpdatingValueDic, so this one may stay
        /// null.
        /// </summary>
        public Dictionary<string, string> DeviceValueDic { get; set; }
        public Dictionary<string, string> OriginalValueDic { get; set; }
        public Dictionary<string, string> UpdatingValueDic { get; set; }

        //変換対象1: 小数点情報を元にFLOAT CONVERT変換を行い送信する値.
        //           それぞれのCHにて変換処理が必要な為、CH番号含めたIDで保持し予め作っておく
        private Dictionary<int, List<string>> SDP_TARGET_DIC;
        /// <summary>
        /// Each prefix is joined with a channel number, so "SH_CH" becomes "SH_CH3" for channel 3.
        /// These IDs are converted with that channel's SDP value.
        /// </summary>
        public static string[] FLOATCONVERT_TARGET_ID_ARRAY_BY_SDP =
        {
            "SH_CH",
            "SL_CH",
            "BIAS_CH"
        };

        //変換対象2：温度入力の場合の信号レンジ情報を元に小数点情報を取り出し、送信する値
        //           変化対象がチャンネル番号ごとに分かれる為、それぞれのCHにて変換処理が必要な為、CH番号含めたIDで保持し予め作っておく
        private Dictionary<int, List<string>> RANGE_TARGET_DIC;

        /// <summary>
        /// These IDs are converted with the point position taken from the channel's signal range
        /// rather than its SDP.
        /// </summary>
        public static string[] FLOATCONVERT_TARGET_ID_ARRAY_BY_RANGE =
        {
            "RH_CH",
            "RL_CH"
        };

        //変換対象３：正負の変換
        public static Dictionary<string, int> FLOATCONVERT_TARGET_ID_DIC = new Dictionary<string, int>
        {
            {"ERJC_CH", 1},
        };

        //UIから入力される情報の整合性をとるため、アドレスが置き換わるIDについて別名を付与する
        private Dictionary<string, string> ADDR_REPLACE_TARGET_DIC = new Dictionary<string, string>
        {
            {"USER_ID", "W_USER_ID" },
            {"PASSWORD", "W_PASSWORD" },
            {"IP_ADDR1_P1", "W_IP_ADDR1_P1" },
            {"IP_ADDR2_P1", "W_IP_ADDR2_P1" },
            {"IP_ADDR3_P1", "W_IP_ADDR3_P1" },
            {"IP_ADDR4_P1", "W_IP_ADDR4_P1" },
            {"IP_ADDR1_P2", "W_IP_ADDR1_P2" },
            {"IP_ADDR2_P2", "W_IP_ADDR2_P2" },
            {"IP_ADDR3_P2", "W_IP_ADDR3_P2" },
            {"IP_ADDR4_P2", "W_IP_ADDR4_P2" },
            {"SUBNET1", "W_SUBNET1" },
            {"SUBNET2", "W_SUBNET2" },
            {"SUBNET3", "W_SUBNET3" },
            {"SUBNET4", "W_SUBNET4" },
            {"DEF_GATEWAY1", "W_DEF_GATEWAY1" },
            {"DEF_GATEWAY2", "W_DEF_GATEWAY2" },
            {"DEF_GATEWAY3", "W_DEF_GATEWAY3" },
            {"DEF_GATEWAY4", "W_DEF_GATEWAY4" },
            {"PMTIP_MODE", "W_PMTIP_MODE" },
            {"PMTIP1_IP1", "W_PMTIP1_IP1" },
            {"PMTIP1_IP2", "W_PMTIP1_IP2" },
            {"PMTIP1_IP3", "W_PMTIP1_IP3" },
            {"PMTIP1_IP4", "W_PMTIP1_IP4" },
            {"PMTIP2_IP1", "W_PMTIP2_IP1" },
            {"PMTIP2_IP2", "W_PMTIP2_IP2" },
            {"PMTIP2_IP3", "W_PMTIP2_IP3" },
            {"PMTIP2_IP4", "W_PMTIP2_IP4" },
            {"PMTIP1_MAC1", "W_PMTIP1_MAC1" },
            {"PMTIP1_MAC2", "W_PMTIP1_MAC2" },
            {"PMTIP1_MAC3", "W_PMTIP1_MAC3" },
            {"PMTIP1_MAC4", "W_PMTIP1_MAC4" },
            {"PMTIP1_MAC5", "W_PMTIP1_MAC5" },
            {"PMTIP1_MAC6", "W_PMTIP1_MAC6" },
            {"PMTIP2_MAC1", "W_PMTIP2_MAC1" },
            {"PMTIP2_MAC2", "W_PMTIP2_MAC2" },
            {"PMTIP2_MAC3", "W_PMTIP2_MAC3" },
            {"PMTIP2_MAC4", "W_PMTIP2_MAC4" },
            {"PMTIP2_MAC5", "W_PMTIP2_MAC5" },
            {"PMTIP2_MAC6", "W_PMTIP2_MAC6" },
            {"DHCP", "W_DHCP" },
            {"SET_PORT", "W_SET_PORT" },
            {"USB_TYPEC", "W_USB_TYPEC" },
        };

        /// <summary>
        /// For each channel from 1 to ChannelMax, builds the three ID groups. For channel 2 they
        /// are SH_CH2, SL_CH2 and BIAS_CH2; RH_CH2 and RL_CH2; and ERJC_CH2 mapped to a fixed
        /// position of 1.
        /// </summary>
        public SettingsUpdater()
        {
            //それぞれのCHについて、読み替えるIDを動的に登録する
            SDP_TARGET_DIC = new Dictionary<int, List<string>>();
            RANGE_TARGET_DIC = new Dictionary<int, List<string>>();
            TARGET_DIC = new Dictionary<int, Dictionary<string, int>>();
            for (int ch = 1; ch <= Const.ChannelMax; ch++)
            {
                var chStr = ch.ToString();

                var tempSdp = new List<string>();
                foreach(var sdpId in FLOATCONVERT_TARGET_ID_ARRAY_BY_SDP)
                {
                    tempSdp.Add(sdpId + chStr);
                }
                SDP_TARGET_DIC.Add(ch, tempSdp);

                var tempRange= new List<string>();
                foreach(var rangeId in FLOATCONVERT_TARGET_ID_ARRAY_BY_RANGE)
                {
                    tempRange.Add(rangeId + chStr);
                }
                RANGE_TARGET_DIC.Add(ch, tempRange);

                var tempTarget = new Dictionary<string, int>();
                foreach(var fixedConv in FLOATCONVERT_TARGET_ID_DIC)
                {
                    tempTarget.Add(fixedConv.Key + chStr, fixedConv.Value);
                }
                TARGET_DIC.Add(ch, tempTarget);
            }
        }

        /// <summary>
        /// Assigned in the constructor, and keyed by channel to a map from a full ID to its fixed
        /// point position.
        /// </summary>
        private Dictionary<int, Dictionary<string, int>> TARGET_DIC;

        /// <summary>
        /// Returns the given sdp for an SDP-group ID, the fixed position for a fixed-group ID, and
        /// 0 otherwise. For channel 2 with sdp 3, "SH_CH2" gives 3, "ERJC_CH2" gives 1, and
        /// "RH_CH2" gives 0, because range IDs are not checked here.
        /// </summary>
        public int GetSdp(int ch, string id, int sdp)
        {
            if (SDP_TARGET_DIC.TryGetValue(ch, out var tempList))
            {
                if (tempList.Contains(id) == true)
                {
                    return sdp;
                }
            }
            if (TARGET_DIC.TryGetValue(ch, out var tempDic))
            {
                if (tempDic.TryGetValue(id, out int value))
                {
                    return value;
                }
            }
            return 0;
        }

        public bool UpdateDeviceSettings(List<InputFieldItem> list, bool isNeedEtherSW, out string error)
        {
            error = string.Empty;

            Dictionary<string, string> sendDic = new Dictionary<string, string>();

            //変換を行うためのSDP情報の抽出
            var sdpDic = GetChAndSDPDic(list);
            // Null means some channel's SDP item was missing or not an integer. Nothing is sent in
            // that case.
            if (sdpDic == null)
            {
                error = Framework.GetString("Common.Message.InvalidFormat");
                return false;
            }

            //送信値の加工
            foreach (var item in list)
            {
                List<KeyValuePair<string, string>> pairList = null;

                //スレッドを置き換える
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    pairList = item.ExtractValueList(out mUpdateError);
                }
                );

                // A single item that returns no pairs aborts the whole update before anything is
                // written.
                if (pairList == null || pairList.Count == 0)
                {
                    error = mUpdateError;
                    return false;
                }

                //ディクショナリなので重複は生じないが、念のため重複を避ける実装
                foreach (var pair in pairList)
                {
                    // When two items give the same key, the first value is kept.
                    if (!sendDic.ContainsKey(pair.Key))
                    {
                        sendDic.Add(pair.Key, pair.Value);
                    }
                }
            }
            //FLOAT CONVERT変換を目的とした置き換え
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // This runs after every pair is collected, so the converted strings overwrite the
                // raw values. A conversion target absent from sendDic is added.
                ConvertFloatStringToIntString(ref sendDic, list, sdpDic);
            }
            );

            //書き込むアドレスに置き換える
            var targetArray = sendDic.ToList();
            // Only the keys listed in ADDR_REPLACE_TARGET_DIC change. Values and list order stay
            // the same.
            ReplaceReadAddrToWriteAddr(ref targetArray);

            //設定の書き込み
            if (Framework.Instance.SettingsManager.SetSettings(targetArray, isNeedEtherSW, out error) == false)
            {
                ScreenManager.ScreenManager.AbortProgressDialog();
                return false;
            }

            //ビットレートとデータビット設定の場合は単体通信になる為、これ以降の処理は行わない
            if (isNeedEtherSW == true)
            {
                return true;
            }

            //新たな値をDevice上から読み込む
            if (!Framework.Instance.SettingsManager.GetSettings())
            {
                ScreenManager.ScreenManager.AbortProgressDialog();
                error = Framework.GetString("SettingsScreen.Error.ReadRegisterFailed");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clearing these makes IsCompareReady return false until the dictionaries are set again.
        /// </summary>
        public void ClearCompareValueDic()
        {
            DeviceValueDic = null;
            OriginalValueDic = null;
            UpdatingValueDic = null;
        }

        public bool IsCompareReady()
        {
            //Deviceの値が不要になった
            if (OriginalValueDic != null && UpdatingValueDic != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps each item's ItemID to the text of its reference-mode Label. The value is null when
        /// that control is not a Label, and the first item wins for a repeated ItemID. The string
        /// cast needs the Label content to be a string or null.
        /// </summary>
        public static Dictionary<string, string> GetFieldValueDic(List<InputFieldItem> source)
        {
            Dictionary<string, string> comparingValueDic = new Dictionary<string, string>();
            foreach (var item in source)
            {
                //RefViewにラベルとして登録しているものの中身を拾う
                //ただし、パスワード、ユーザーIDについてのみ、マスク処理により"●"の値になっているため、その対象は実値を用いる
                var comparingValue = (string)(item.RefModeControl as Label)?.Content;
                if (item.Settings.ID == "USER_ID" || item.Settings.ID == "PASSWORD")
                {
                    comparingValue = item.Settings.Value;
                }

                if (!comparingValueDic.ContainsKey(item.ItemID))
                {
                    comparingValueDic.Add(item.ItemID, comparingValue);
                }
            }
            return comparingValueDic;
        }

        //変換対象１、２から送信すべき値を加工する
        private void ConvertFloatStringToIntString(ref Dictionary<string, string> sendDic, List<InputFieldItem> srcList, Dictionary<int, int> sdpDic)
        {
            for (int chNum = 1; chNum <= Const.ChannelMax; chNum++)
            {
                //変換対象にそれぞれのCH情報が必要
                //小数点位置にチャネル番号が必要なため、変換対象１、２IDは、ディクショナリの上位元としてチャネル番号を持ち置く

                //変換対象1
                foreach (var target in SDP_TARGET_DIC[chNum])
                {
                    var item = srcList.Find(n => n.ItemID == target);
                    if (item != null)
                    {
                        sendDic[target] = item.ConvertToIntStringFromFloatString(sdpDic[chNum]);
                    }
                }

                //変換対象２
                //入力したRHRLを、レンジ情報を小数点に置き換えて、小数点入りのまま整数型として送信する
                int pointPos = GetRangeBasedPointPos(srcList, chNum);
                foreach (var target in RANGE_TARGET_DIC[chNum])
                {
                    var item = srcList.Find(n => n.ItemID == target);
                    if (item != null)
                    {
                        sendDic[target] = item.ConvertToIntStringFromFloatString(pointPos);
                    }
                }
                foreach (var target in TARGET_DIC[chNum])
                {
                    var item = srcList.Find(n => n.ItemID == target.Key);
                    if (item != null)
                    {
                        sendDic[target.Key] = item.ConvertToIntStringFromFloatString(target.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first extracted pair's value as an int, or 0 when no item has that ID.
        /// int.Parse throws FormatException on a non-integer value, and the first pair must exist.
        /// </summary>
        private int GetHeadValueInt(List<InputFieldItem> srcList, string id)
        {
            var kvpList = srcList.Find(n => n.ItemID == id)?.ExtractValueList(out mUpdateError);
            if (kvpList != null)
            {
                return int.Parse(kvpList[0].Value);
            }
            return 0;
        }

        /// <summary>
        /// Builds IDs such as "IN_CH3" and "UNIT_CH3" for channel 3. It uses Range1 of the input
        /// type's signal info, or Range2 when the input is a temperature input shown in the UNIT_F
        /// unit. A missing item counts as 0 for both the input type and the unit.
        /// </summary>
        private int GetRangeBasedPointPos(List<InputFieldItem> srcList, int ch)
        {
            var chStr = "CH" + ch.ToString();
            var inTypeId = "IN_" + chStr;
            var unitId = "UNIT_" + chStr;

            //入力信号タイプ、表示単位情報を取得する
            var inType = GetHeadValueInt(srcList, inTypeId);
            var unit = GetHeadValueInt(srcList, unitId);

            //入力信号情報を元に信号範囲を定める
            var signalInfo = Const.SIGNAL_RANGE_DIC[inType];
            var range = signalInfo.Range1;
            if (InputSignalType.IsTemperatureInput(signalInfo) == true && unit == Const.UNIT_F)
            {
                range = signalInfo.Range2;
            }

            //変換対象２のデバイス側小数点情報を取得する
            return range.PointPosition;
        }

        //UIが持つ読み出し時のアドレスを書き込み時のアドレスに置き換える
        private void ReplaceReadAddrToWriteAddr(ref List<KeyValuePair<string, string>> targetArray)
        {
            for (int index = 0; index < targetArray.Count; index++)
            {
                var id = targetArray[index].Key;
                var value = targetArray[index].Value;
                if (ADDR_REPLACE_TARGET_DIC.ContainsKey(id))
                {
                    id = ADDR_REPLACE_TARGET_DIC[id];

                    //targetArrayにリストとして再登録する
                    targetArray[index] = new KeyValuePair<string, string>(id, value);
                }
            }
        }

        /// <summary>
        /// Reads each channel's decimal point position from the typed text of its SDP item on the
        /// UI thread. It returns null at the first channel that fails, and otherwise a map from
        /// channel number to position.
        /// </summary>
        private Dictionary<int, int> GetChAndSDPDic(List<InputFieldItem> src)
        {
            Dictionary<int, int> sdpDic = new Dictionary<int, int>();

            //小数点情報
            for (int chNum = 1; chNum <= Const.ChannelMax; chNum++)
            {
                var destId = "SDP_CH" + chNum.ToString();

                //変数スコープ遷移の考慮
                var item = default(InputFieldItem);

                int val = 0;
                //スレッド置き換えを行う
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    item = src.Find(n => n.ItemID == destId);
                    // A missing SDP item, or one whose value is not a whole number, is treated as
                    // missing, so it reaches the return null below instead of throwing here.
                    if (item != null && !int.TryParse(item.InputedValue, out val)) item = null;
                });

                if (item == null)
                {   //変換対象１、２では小数点情報が必須のため
                    Framework.Instance.LogManager.DebugLog("小数点情報なし");
                    return null;
                }

                sdpDic.Add(chNum, val);
            }
            return sdpDic;
        }
    }
}
