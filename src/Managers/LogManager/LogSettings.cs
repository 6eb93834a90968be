/*
 * Holds the log options stored in the tool settings XML: the level, line limits for config.log and
 * com.log, and the monitoring flush interval.
 */
using System.Xml;
using System.Xml.Serialization;
using Welbetor.VZeroSettings.Commons;

namespace Welbetor.VZeroSettings.Managers.LogManager
{
    public class LogSettings
    {
        /// <summary>
        /// Defaults are low level, 100 lines per file and a flush every 5000 ms. Elements present
        /// in the XML overwrite them when it is deserialized.
        /// </summary>
        public LogSettings()
        {
            LogLevel = 0;
            ConfigLogLines = 100;
            ComLogLines = 100;
            MoniterLogFlushInterval = 5000;
        }

        #region プロパティ
        /// <summary>
        /// ログレベル
        /// 0:低 1:高
        /// </summary>
        [XmlElement]
        public int LogLevel { get; set; }

        /// <summary>
        /// 保存モニタログ数
        /// </summary>
        [XmlElement]
        public int ConfigLogLines { get; set; }

        /// <summary>
        /// 保存通信ログ数
        /// </summary>
        [XmlElement]
        public int ComLogLines { get; set; }

        /// <summary>
        /// モニタログ書き込み間隔[ms]。
        /// </summary>
        [XmlElement]
        public int MoniterLogFlushInterval { get; set; }
        #endregion
    }
}
