/*
 * Stores tool history, made up of a general section, the last connection and the connection
 * history, as a UTF-16 XML file through XmlSerializer. TryLoad and TrySave each build a serializer
 * for the whole ToolHistory graph and report only success or failure as a bool, swallowing every
 * exception.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Welbetor.VZeroSettings.Managers.SettingsManager
{
    /// <summary>
    /// ツール履歴クラス
    /// </summary>
    [Serializable]
    public class ToolHistory
    {
        /// <summary>
        /// ツール履歴のバージョンと設定情報を保存する変数の初期化。
        /// </summary>
        public ToolHistory()
        {
            // All three parts are created up front, so a new instance serializes with every
            // element present. XmlSerializer also runs this constructor before filling values from
            // the file.
            this.ToolHistoryGeneral = new ToolHistoryGeneral();
            this.LastConnection = new LastConnection();
            this.ConnectionHistory = new ConnectionHistory();
        }

        /// <summary>
        /// バージョン情報
        /// </summary>
        [XmlElement("General")]
        public ToolHistoryGeneral ToolHistoryGeneral { get; set; }

        /// <summary>
        /// デバイスIPアドレス
        /// </summary>
        [XmlElement]
        public LastConnection LastConnection { get; set; }

        /// <summary>
        /// コンボボックス(通信方法、機器名)選択情報を保存するリスト
        /// </summary>
        [XmlElement]
        public ConnectionHistory ConnectionHistory { get; set; }

        /// <summary>
        /// ツール履歴ファイル読み込みメソッド
        /// </summary>
        /// <param name="path"></param>
        /// <param name="history"></param>
        /// <returns></returns>
        public static bool TryLoad(string path, out ToolHistory history)
        {
            history = null;

            try
            {
                var serializer = new XmlSerializer(typeof(ToolHistory));

                var encoding = new UnicodeEncoding();

                using (var reader = new StreamReader(path, encoding))
                {
                    // history stays null whenever false is returned, including for a missing file
                    // or malformed XML.
                    history = (ToolHistory)serializer.Deserialize(reader);
                    return true;
                }
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// ツール履歴ファイル保存メソッド
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool TrySave(string path)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(ToolHistory));
                var encoding = new UnicodeEncoding();

                // The file is overwritten, not appended, and written as UTF-16 to match TryLoad.
                using (var writer = new StreamWriter(path, false, encoding))
                {
                    serializer.Serialize(writer, this);
                }

                return true;
            }
            catch (Exception)
            {

            }

            return false;
        }


    }
}
