/*
 * Carries the tool history file version, serialized as the ToolVersion element.
 */
using System.Xml.Serialization;

namespace Welbetor.VZeroSettings.Managers.SettingsManager
{
    public class ToolHistoryGeneral
    {
        public ToolHistoryGeneral()
        {
            // New objects get the default version; deserialization replaces it when the file has a
            // ToolVersion element.
            ToolVersion = Const.Default.ToolVersion;
        }

        /// <summary>
        /// ツール履歴ファイルバージョン
        /// </summary>
        [XmlElement]
        public string ToolVersion { get; set; }

        public class Const
        {
            public class Default
            {
                public const string ToolVersion = "R1.00.01";
            }
        }

    }
}
