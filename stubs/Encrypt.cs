// Stand-in for the device maker's firmware-file cipher, which is not in this source.
// DecStr decodes one Base64 line to UTF-8 text; a firmware file for this stand-in is an
// S-record file whose every line is Base64-encoded twice.
using System;
using System.Text;

namespace Welbetor.VZeroSettings.Commons
{
    /// <summary>
    /// ファームウェアファイルの復号 (スタンドイン: Base64)
    /// </summary>
    public static class Encrypt
    {
        /// <summary>
        /// 1行を復号する
        /// </summary>
        /// <param name="text">Base64の1行</param>
        /// <returns>復号した文字列</returns>
        public static string DecStr(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
