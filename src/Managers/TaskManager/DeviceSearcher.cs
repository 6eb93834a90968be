/*
 * Collects devices that answer a broadcast search. Start subscribes Handler to the static
 * DeviceFoundHandler event and sends the broadcast. Each response is parsed into a
 * DeviceSearchResult, and a result not already listed is added to DeviceSearchResultList, after
 * which SearchResultUpdated is raised. End clears the list, unsubscribes and stops receiving. A
 * response with the wrong length or one that throws while parsing is logged and dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.CommunicationManager;
using static Welbetor.VZeroSettings.Managers.CommunicationManager.CommunicationManager;


namespace Welbetor.VZeroSettings.Managers.TaskManager
{
    /// <summary>
    /// DEVメッセージの送受信制御を行うクラス。
    /// </summary>
    public class DeviceSearcher
    {

        /// <summary>
        /// Filled only by Handler and emptied by End; listeners read it after SearchResultUpdated.
        /// </summary>
        public List<DeviceSearchResult> DeviceSearchResultList = new List<DeviceSearchResult>();

        // 検索結果受信エラー時言語
        private const string FormatErrorTag = "(Format Error)";

        private class Const
        {
            /// <summary>
            /// A response must be exactly 57 bytes: tag 32, IP 8, serial 9 and time 8, at offsets
            /// 0, 32, 40 and 49.
            /// </summary>
            public static int RESPONSE_LENGTH = 57;
        }

        /// <summary>
        /// 探索結果リスト更新時の外部通知を行います。
        /// </summary>
        public event EventHandler SearchResultUpdated;

        /// <summary>
        /// 検索電文受信時の処理を行います
        /// 検索開始時に登録を行い、ToolManagerと結ぶ
        /// </summary>
        public bool Start()
        {
            // 自分自身を受信発生ハンドラへ登録
            CommunicationManager.CommunicationManager.DeviceFoundHandler += this.Handler;
            // Returns the result of sending the broadcast; Handler stays subscribed even if
            // sending fails.
            return Framework.Instance.CommunicationManager.BroadcastSearchMessage();
        }

        /// <summary>
        /// 検索を終了する時の処理
        /// </summary>
        public void End()
        {
            // The list is cleared so that a later Start begins with no entries.
            this.DeviceSearchResultList.Clear();
            // 受信発生ハンドラへの登録を解除
            CommunicationManager.CommunicationManager.DeviceFoundHandler -= this.Handler;
            Framework.Instance.CommunicationManager.StopSearchResultReceiving();
        }

        /// <summary>
        /// 検索応答の電文をDeviceSearchResultに変換する。
        /// IPアドレスはByte配列を順番にPraseして文字列を作成する。
        /// </summary>
        private DeviceSearchResult ConvertToSearchResult(byte[] data)
        {
            var ascii = new ASCIIEncoding();
            var unicode = Encoding.Unicode;
            var result = new DeviceSearchResult();
            // エラー時表記
            result.Tag = FormatErrorTag;

            // byte数チェック
            if (data.Length < Const.RESPONSE_LENGTH)
            {
                // Short and long responses are both logged with a reason and dropped by returning
                // null.
                Framework.Instance.LogManager.ComLog(false, false, Commons.Const.ComType.Search, data, "電文長不足");
                return null;
            }

            // byte数チェック
            if (data.Length > Const.RESPONSE_LENGTH)
            {
                Framework.Instance.LogManager.ComLog(false, false, Commons.Const.ComType.Search, data, "電文長超過");
                return null;
            }

            try
            {
                // The first 32 bytes decode as UTF-16 little-endian (Encoding.Unicode), so the tag
                // holds up to 16 characters, including any padding.
                result.Tag = unicode.GetString(new ArraySegment<byte>(data, 0, 32).ToArray());

                // IP アドレスは byte 列で表記されている。
                var ipBytes = new ArraySegment<byte>(data, 32, 8).ToArray();
                // The 8 IP bytes hold four 2-byte values, one per octet; the (byte) cast keeps
                // only the low 8 bits of each parsed UInt16.
                var ipBytesArray = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    var value = (UInt16)Util.ParseByTypename("UInt16", ipBytes.Skip(i * 2).Take(2).ToArray());
                    ipBytesArray[i] = (byte)value;
                }
                // IPAddress takes the four bytes in network order, so ipBytesArray[0] becomes the
                // first octet.
                var ip = new IPAddress(ipBytesArray); // ホスト型に変更
                result.IP = ip.ToString();  // string型に変更

                // serial は ascii なので変換して文字列を作成
                result.Serial = ascii.GetString(new ArraySegment<byte>(data, 40, 9).ToArray());

                // LastUpdate はすでに endian が big になっているので、bit数値を戻して unix time にした上で
                // DateTime値に変換する
                // 上位 ms、下位 ls を数値に変換する
                var lsArray = new ArraySegment<byte>(data, 49, 4).ToArray();
                // Bytes 49-52 form the low 32 bits and bytes 53-56 the high 32 bits, each stored
                // big-endian.
                var msArray = new ArraySegment<byte>(data, 49 + 4, 4).ToArray();

                Array.Reverse(lsArray);
                Array.Reverse(msArray);
                // After each half is reversed, the low half comes first, so on a little-endian
                // host BitConverter reads the joined 8 bytes as the 64-bit Unix time.
                Int64 unixTime = BitConverter.ToInt64(lsArray.Concat(msArray).ToArray(), 0);

                // 改めて unix time にした上で DateTime 値にする
                result.LastUpdate = Util.ConvertFromUnixTimeValue(unixTime);
            }
            catch (Exception e)
            {
                // Any exception from the decoding above is logged with its message, and the
                // response is dropped.
                Framework.Instance.LogManager.ComLog(false, false, Commons.Const.ComType.Search, data, e.Message);
                return null;
            }

            Framework.Instance.LogManager.ComLog(false, true, Commons.Const.ComType.Search, data, null);
            return result;
        }

        /// <summary>
        /// 検索応答を受信した時に受信発生ハンドラから呼び出される。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Handler(object sender, DeviceFoundEventArgs e)
        {
            // Runs on whatever thread raises DeviceFoundHandler; null means the response was
            // rejected and already logged.
            DeviceSearchResult newItem = this.ConvertToSearchResult(e.DataArray);
            // 準正常な場合は、nullで戻る
            if (newItem == null) { return; }

            //　すでに存在する場合は、項目を追加しない
            if (-1 != this.DeviceSearchResultList.FindIndex(n => n.Equals(newItem))) { return; }

            // リストに追加する
            this.DeviceSearchResultList.Add(newItem);

            // A response equal by DeviceSearchResult.Equals to a listed one returned earlier, so
            // this is raised only when a new item was added.
            SearchResultUpdated?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
