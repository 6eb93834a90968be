/*
 * Collects static helpers for data-folder paths, Unix-time conversion, the character-set checks
 * Handler uses, conversion of Modbus bytes and text to typed values, fixed-point scaling and
 * formatting, OS language detection, and dialog, help and input utilities. Byte parsing depends on
 * the shared IsBigEndianData flag, which reverses a copy of incoming bytes before BitConverter
 * reads them. Both by-name parsers dispatch on the Const.TYPE_* names, and only the eight numeric
 * names give a value. Time and byte conversion errors are logged through
 * Framework.Instance.LogManager and turned into a fallback value instead of being thrown. The
 * stopwatch helpers share one static Stopwatch.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Globalization;
using Welbetor.VZeroSettings.Commons;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using Welbetor.VZeroSettings.Managers.ScreenManager;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Windows.Media.Media3D;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using System.Linq.Expressions;
using System.Windows.Controls.Primitives;

namespace Welbetor.VZeroSettings.Commons {
    /// <summary>
    /// 共用定数
    /// </summary>
    static class Util {
        #region 永続データ

        /// <summary>
        /// システム既定のLCIDを取得する(日本語/英語の判定用)
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        internal static extern int GetSystemDefaultLCID();

        /// <summary>
        /// データをビッグエンディアンとして扱うか
        /// </summary>
        public static bool IsBigEndianData = true;
        #endregion

        /// <summary>
        /// Userフォルダパス取得
        /// </summary>
        /// <returns>フォルダパス</returns>
        public static string GetUserPath() {
            // Personal resolves to the user's Documents folder. Nothing here creates the folder.
            return Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), Const.USER_FOLDER_NAME);
        }

        /// <summary>
        /// Tempフォルダパス取得
        /// </summary>
        /// <returns>フォルダパス</returns>
        public static string GetTempPath() {
            // Joins LocalApplicationData, ApplicationName and TEMP_FOLDER_NAME, so the result ends
            // in VZConfig\temp. The folder is not created here.
            return Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), Const.ApplicationName, Const.TEMP_FOLDER_NAME);

        }

        /// <summary>
        /// Mediaの色をDrawingに変換する
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static System.Drawing.Color MediaColorToDrawingColor(System.Windows.Media.Color src) {
            // Alpha is copied along with red, green and blue, so transparency survives the
            // conversion.
            return System.Drawing.Color.FromArgb(src.A, src.R, src.G, src.B);
        }

        /// <summary>
        /// UNIXエポック(1970/1/1)
        /// 注意、32BIT符号付きオーバーフロー時刻:2038/1/19
        /// </summary>
        static DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        /// <summary>
        /// Shared by StartStopWatch and StopStopWatch; null means no measurement is running.
        /// </summary>
        static System.Diagnostics.Stopwatch stopwatch = null;

        /// <summary>
        /// 時刻データをDateTimeクラスデータに変換
        /// </summary>
        /// <param name="timeVal">時刻データ</param>
        /// <returns></returns>
        public static DateTime ConvertFromUnixTimeValue(long timeVal) {
            // Starts at DateTimeOffset.MinValue, so a value that FromUnixTimeSeconds rejects
            // (outside years 1 to 9999) yields DateTime.MinValue after the error is logged. A
            // value of 0 gives the Unix epoch expressed in local time.
            DateTimeOffset d = DateTimeOffset.MinValue;
            try {
                //範囲外の値では
                //
                //System.ArgumentOutOfRangeException
                //
                //が発生するので、キャッチで処理する。
                d = DateTimeOffset.FromUnixTimeSeconds(timeVal);
                //ローカルに変換
                d = d.ToLocalTime();
            }
            catch (Exception ex) {
                Framework.Instance.LogManager.DebugLog(ex.Message);
            }
            // dateTimeを返します。
            return d.DateTime;
        }

        /// <summary>
        /// DateTimeクラスデータを送信用時刻データに変換
        /// </summary>
        /// <param name="dateTime">時刻</param>
        /// <returns></returns>
        public static long ConvertToUnixTimeValue(DateTime dateTime) {
            // The implicit conversion treats a Local or Unspecified DateTime as local time and a
            // Utc one as UTC. The result is in whole seconds, so a round trip through
            // ConvertFromUnixTimeValue loses any fraction.
            DateTimeOffset dateTimeOffset = dateTime;
            return dateTimeOffset.ToUnixTimeSeconds();
        }
                
        /// <summary>
        /// TextBoxがASCIIだけになっているかバリデーションする
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsAsciiOnly(this String s){

            //ASCII文字以外のテキストに一致する
            Regex re = new Regex(@"[^\u0020-\u007E]");

            // The pattern matches any character outside printable ASCII 0x20–0x7E. Tab, newline
            // and all non-ASCII text fail, while an empty string passes.
            if (re.IsMatch(s)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 文字列の末尾で使われているnull文字を消して戻す。
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string TrimEnd0(this string s) {
            // Only trailing NUL characters are removed; in "AB\0C" the NUL stays.
            return s.TrimEnd(new[] { '\0' });
        }

        /// <summary>
        /// TextBoxにペーストされていいものがIP表記要素かチェック
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsIPElementInput(this String s) {

            Regex re = new Regex(@"[^0-9.]");

            // Only digits and dots are allowed, and their order is not checked, so "1..2" passes
            // and so does an empty string.
            if (re.IsMatch(s)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// TextBoxにペーストされていいものがMAC表記要素かチェック
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsMACElementInput(this String s) {

            Regex re = new Regex(@"[^0-9A-Fa-f-]");

            // Hex digits in either case and hyphens pass; a colon or a space fails the whole
            // string.
            if (re.IsMatch(s)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// TextBoxにペーストされていいものが指定した数値が数値かチェック
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsNumberInput(this String s) {

            Regex re = new Regex(@"[^0-9.-]");

            // Digits, dots and minus signs pass in any order, so "1-2." passes as well; the text
            // is never parsed.
            if (re.IsMatch(s)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 型名の文字列を指定して、文字列を
        /// TryParseする。
        /// </summary>
        /// <param name="type"></param>
        /// <param name="src"></param>
        /// <param name="resultValue"></param>
        /// <returns></returns>
        public static bool TryParseByTypename(string type, string src, out object resultValue) {
            // An unknown type name matches no case, so the result is false with resultValue null.
            // When a known type fails to parse, resultValue holds that type's zero, boxed, and the
            // result is false. Parsing uses the current culture, so separators follow it.
            bool ret = false;
            object obj = null;
            switch (type) {
                case Const.TYPE_UINT8: {
                        byte b;
                        ret = byte.TryParse(src, out b);
                        obj = b;
                        break;
                    }
                case Const.TYPE_UINT16: {
                        UInt16 b;
                        ret = UInt16.TryParse(src, out b);
                        obj = b;
                        break;
                    }
                case Const.TYPE_UINT32: {
                        UInt32 b;
                        ret = UInt32.TryParse(src, out b);
                        obj = b;
                        break;
                    }
                case Const.TYPE_INT8: {
                        sbyte b;
                        ret = sbyte.TryParse(src, out b);
                        obj = b;
                        break;
                    }
                case Const.TYPE_INT16: {
                        Int16 b;
                        ret = Int16.TryParse(src, out b);
                        obj = b;
                        break;
                    }
                case Const.TYPE_INT32: {
                        Int32 b;
                        ret = Int32.TryParse(src, out b);
                        obj = b;
                        break;
                    }
                case Const.TYPE_SINGLE: {
                        Single s;
                        ret = Single.TryParse(src, out s);
                        obj = s;
                        break;
                    }
                case Const.TYPE_DOUBLE: {
                        Double b;
                        ret = Double.TryParse(src, out b);
                        obj = b;
                        break;
                    }
            }
            //出力内容を更新
            resultValue = obj;
            return ret;
        }

        /// <summary>
        /// Byte配列(ModbusのRead由来情報を)
        /// 型名
        /// で変換して返してくれる。
        /// </summary>
        /// <param name="type">型名</param>
        /// <param name="src">変換したいByte列</param>
        /// <returns></returns>
        public static object ParseByTypename(string type, byte[] src) {
            // Returns null for a type name without a case here, TYPE_STRING included, and for any
            // input that makes the conversion throw, such as an array shorter than the type needs.
            object ret = null;

            byte[] temp = src;
            //変換できないかもしれない部分はtry-catchで!
            try {
                // A copy is reversed, so the caller's array stays as it is; temp is the same copy.
                // With big-endian data, {0x12,0x34} becomes {0x34,0x12}, which BitConverter reads
                // as 0x1234 on a little-endian host.
                if (IsBigEndianData) {
                    src = (byte[])src.Clone();
                    temp = src;
                    Array.Reverse(src);
                }

                switch (type) {
                    case Const.TYPE_UINT8:
                        // After the reverse, temp[0] is the last source byte, so a big-endian
                        // {0x00, 0x7F} gives 0x7F. With IsBigEndianData false, it is the first
                        // byte.
                        ret = temp[0];
                        break;
                    // The whole array is reversed, so a longer array is read from its last bytes:
                    // {0x00, 0x00, 0x12, 0x34} read as UInt16 gives 0x1234 on a little-endian
                    // host.
                    case Const.TYPE_UINT16:
                        ret = BitConverter.ToUInt16(src, 0);
                        break;
                    case Const.TYPE_UINT32:
                        ret = BitConverter.ToUInt32(src, 0);
                        break;
                    case Const.TYPE_INT8:
                        ret = (sbyte)temp[0];
                        break;
                    case Const.TYPE_INT16:
                        ret = BitConverter.ToInt16(src, 0);
                        break;
                    case Const.TYPE_INT32:
                        ret = BitConverter.ToInt32(src, 0);
                        break;
                    case Const.TYPE_SINGLE:
                        ret = BitConverter.ToSingle(src, 0);
                        break;
                    case Const.TYPE_DOUBLE:
                        ret = BitConverter.ToDouble(src, 0);
                        break;
                }
            }
            catch (Exception ex) {
                Framework.Instance.LogManager.DebugLog(ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// 文字列を
        /// 型名
        /// で変換して返してくれる。
        /// </summary>
        /// <param name="type">型名</param>
        /// <param name="srcString">変換したい文字列</param>
        /// <returns></returns>
        public static object ParseByTypename(string type, string srcString) {
            // The text's UTF-16 little-endian bytes are converted, not a parsed number. With
            // IsBigEndianData set, "A" ({0x41, 0x00}) read as UInt16 gives 0x4100 on a
            // little-endian host.
            byte[] unicodeByteString = Encoding.Unicode.GetBytes(srcString);

            return ParseByTypename(type, unicodeByteString);
        }

        /// <summary>
        /// Ascii文字をbyte[]型に変換する
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] AsciiConvertToByteArray(string str) {

            // Characters outside ASCII become '?' bytes, one byte per UTF-16 unit.
            return Encoding.ASCII.GetBytes(str);

        }

        /// <summary>
        /// 上位32bit/下位32bitのByte配列からInt64の数値を取得する
        /// </summary>
        /// <param name="high"></param>
        /// <param name="low"></param>
        /// <returns></returns>
        public static Int64 Combine2ByteArrayToInt64(byte[] high, byte[] low) {

            // The arrays are joined high then low and read in host byte order, which makes this
            // the exact inverse of SplitInt64To2ByteArray. The two arrays must total at least 8
            // bytes, or BitConverter throws.
            return BitConverter.ToInt64(high.Concat(low).ToArray(), 0);
        }
                
        /// <summary>
        /// Int64の数値を、上位32bit/下位32bitのByte配列を指定して返させる
        /// </summary>
        /// <param name="src"></param>
        /// <param name="high"></param>
        /// <param name="low"></param>
        public static void SplitInt64To2ByteArray(Int64 src, out byte[] high, out byte[] low) {
            high = new byte[4];
            low = new byte[4];

            // GetBytes uses host order, so on a little-endian host the value 1 splits into high
            // {1,0,0,0} and low {0,0,0,0}.
            byte[] temp = BitConverter.GetBytes(src);
            Array.Copy(temp, high, 4);
            Array.Copy(temp, 4, low, 0, 4);
        }

        /// <summary>
        /// エラーダイアログを表示する
        /// </summary>
        /// <param name="message"></param>
        public static void ShowError(string message) {
            // Shown through ScreenManager with an OK button and the Hand (error) icon.
            ScreenManager.ShowMessageDialog(System.Windows.MessageBoxButton.OK, message, MessageBoxImage.Hand);
        }


        /// <summary>
        /// Int値とPointstringからFloat値を形成して返す
        /// </summary>
        /// <param name="value"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static float ConvertFromValueAndPointstring(int value, string point) {
            double d = value;
            // The float literal 0.1f widened to double is close to, but not exactly, 0.1.
            // int.Parse throws on a non-numeric point string. Value 1234 with point "2" gives
            // about 12.34.
            double scale = 0.1f;

            //0.1のpoint乗して、
            scale = Math.Pow(scale, int.Parse(point));

            //float値を返す
            return (float)(d * scale);
        }

        /// <summary>
        /// IntとPointからFloat値を
        /// </summary>
        /// <param name="val"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static float ConvertToFloat(int val, int point) {
            // Same scaling with an int point: val times 0.1 to the power point, so -505 with point
            // 1 gives about -50.5.
            double temp = Math.Pow(0.1f, point);
            return (float)((val) * temp);
        }


        /// <summary>
        /// IntとPointからDecimal値を
        /// </summary>
        /// <param name="val"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static decimal ConvertToDecimal(int val, int point) {
            // The power is computed in double and then converted to decimal: 1234 with point 2
            // gives 12.34, and a negative point scales up, so 5 with point -2 gives 500.
            decimal temp = (decimal)Math.Pow(0.1, point);
            return val * temp;
        }
        

        /// <summary>
        /// Debug用 Stopwatchによる時間計測
        /// </summary>
        /// <param name="mark"></param>
        public static void StartStopWatch(string mark) {

            //初期化
            if (stopwatch != null) {
                // A second start discards the running stopwatch, so timing always begins from
                // zero.
                stopwatch.Stop();
                stopwatch = null;
            }
            stopwatch = new System.Diagnostics.Stopwatch();

            stopwatch.Start();
        }
        /// <summary>
        /// StartStopWatchの計測を止める
        /// </summary>
        /// <param name="mark"></param>
        public static void StopStopWatch(string mark) {
            // Stopping with nothing running does nothing. Clearing the field lets the next
            // StartStopWatch begin fresh.
            if (stopwatch == null) {
                return;
            }

            stopwatch.Stop();

            stopwatch = null;
        }


        /// <summary>
        /// IDPass入力などで、入力された文字列が
        /// なんバイトであっても、UTF16基準で
        /// バイトカウント->(文字数)に変換する
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static int CalcUTF16CharLimitByBytes(int bytes) {
            //例
            //2バイト...0文字
            //3バイト...1文字

            //Null文字を入れるのは与えられている文字数 -1
            //それでもマイナスになったら0

            int maxCharNum = (bytes - 1) / 2;
            // 33 bytes (Const.IDPASS_BYTE_MAX) gives 16, matching IDPASS_STRING_MAX. Integer
            // division truncates toward zero, so 0 bytes already gives 0, and the clamp acts only
            // on negative counts: -3 gives -2, which is raised to 0.
            if (maxCharNum < 0) {
                maxCharNum = 0;
            }

            return maxCharNum;
        }
        
        /// <summary>
        /// IsJapaneseOSがJapanese版かどうか
        /// </summary>
        /// <returns></returns>
        public static bool IsJapaneseOS() {
            // GetSystemDefaultLCID reports the system default locale, not the user's UI language,
            // and only a culture named exactly ja-JP counts as Japanese.
            CultureInfo ci = new CultureInfo(Util.GetSystemDefaultLCID()); 
            if (ci.Name == Const.CultureJP) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// システム言語に与える文字列を返す
        /// </summary>
        /// <returns></returns>
        public static string GetOsCultureString() {
            if (IsJapaneseOS()){
                return Const.CultureJP;
            }
            return Const.CultureUS;
        }

        /// <summary>
        /// 指定された文字列をDecimal変換の上、指定されたスケーリングで想定された値に丸めて得られた数字の文字列表現を得る
        /// </summary>
        /// <param name="sdp"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ConvertToFloatString(int sdp, string value) {
            decimal d;
            d = new decimal();
            // Text that decimal.TryParse rejects under the current culture is returned unchanged.
            // Otherwise the number is divided by 10^sdp, so sdp 2 with "12345" gives 123.45 and
            // then "123.45".
            if (!decimal.TryParse(value, out d)) {
                return value;
            }
            decimal mp = (decimal)Math.Pow(10, sdp);
            d = d / mp;
            return ConvertToFloatString(sdp, d);
        }

        public static string ConvertToFloatString(int sdp, decimal dVal) {

            decimal d = dVal;
            decimal mp = (decimal)Math.Pow(10, sdp);
            // Floor rounds toward negative infinity, not to nearest: with sdp 2, 1.239 becomes
            // "1.23" and -1.231 becomes "-1.24". The F format pads zeros, so 1.5 prints as "1.50",
            // with the current culture's decimal separator.
            d = decimal.Floor(d * mp) / mp;

            return string.Format("{0:F" + sdp.ToString() + "}", d);
        }

        /// <summary>
        /// sdp指定倍率値であるdecimal型の倍率に変換
        /// </summary>
        /// <param name="sdp"></param>
        /// <returns></returns>
        public static decimal GetMagnification(int sdp) {
            // sdp 3 gives 1000. The power is computed in double and then converted.
            return (decimal)Math.Pow(10, sdp);
        }

        /// <summary>
        /// 与えられたType指定から名称を取得
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetUnitString(SignalRange.UnitType type) {
            // Only the temperature units produce a symbol; V, mV, ohm and None all give an empty
            // string.
            switch (type) {
                case SignalRange.UnitType.V:
                    return "";
                case SignalRange.UnitType.mV:
                    return "";
                case SignalRange.UnitType.ohm:
                    return "";
                case SignalRange.UnitType.Celsius:
                    return "℃";
                case SignalRange.UnitType.Fahrenheit:
                    return "℉";
            }
            return "";
        }

        /// <summary>
        /// helpショートカット
        /// </summary>
        public static void ShowHelp() {
            string helpName = "IM.pdf";
            try {

                // Process.Start is given the full path of IM.pdf in the user folder. Any exception
                // it raises is caught and shown as an error, with the folder and file name filled
                // into the resource message.
                System.Diagnostics.Process.Start(Path.Combine(GetUserPath(), helpName));
            } catch {
                ShowError(string.Format((string)Framework.GetResource("Common.Message.HelpFileError"), GetUserPath(), helpName));
            }                                 
           
        }

        /// <summary>
        /// A plain static slot with no logic; this class neither sets nor reads it.
        /// </summary>
        public static Mutex Mutex {
            get;
            set;
        }

        /// <summary>
        /// DefaultDesktopOnlyを使うことで、メッセージダイアログを
        /// デスクトップ上の最前面に表示する。
        /// </summary>
        /// <param name="message"></param>
        /// <param name="image"></param>
        public static void ShowWindowsErrorDialog(string message, MessageBoxImage image = MessageBoxImage.Hand) {
            // DefaultDesktopOnly shows the box on the active desktop without an owner window. The
            // caption is ApplicationName, and the icon defaults to Hand.
            MessageBox.Show(
                messageBoxText: message,
                caption: Const.ApplicationName,
                button: MessageBoxButton.OK,
                icon: image,
                defaultResult: MessageBoxResult.OK,
                options: MessageBoxOptions.DefaultDesktopOnly
                );
        }
        /// <summary>
        /// スペースキーを無効化する
        /// </summary>
        /// <param name="textBox"></param>
        public static void DeregisterSpaceKeyEvent(System.Windows.UIElement textBox) {
            // Binding Space and Shift+Space to NotACommand makes those key gestures end at the
            // binding, so they go no further in the element. A null element is skipped by the
            // null-conditional.
            textBox?.InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.Space, ModifierKeys.None));
            textBox?.InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.Space, ModifierKeys.Shift));
        }
        public static string ReplaceSafeCharacter(string rawString) {
            string sanitizedFileName = rawString;
            foreach (char invalidChar in Path.GetInvalidFileNameChars()) {
                // Each character listed by Path.GetInvalidFileNameChars is replaced by 'x', so
                // "a:b?.txt" becomes "axbx.txt" and the length is kept.
                sanitizedFileName = sanitizedFileName.Replace(invalidChar, 'x');
            }
            return sanitizedFileName;
        }


    }
}
