/*
 * Holds one device's serial number and last connection time as strings that XmlSerializer writes
 * as XML elements. The constructor sets both to empty strings, so neither starts out null.
 */
using System.Xml.Serialization;

namespace Welbetor.VZeroSettings.Managers.SettingsManager
{
    /// <summary>
    /// ビットレート設定や設定ポート設定の際、かつ複数台の設定作業を行う場合に、
    /// 現在操作中の機器に対して、すでに操作済みの機器一覧から使用する為の情報クラス
    /// シリアルナンバーで比較処理を行い、除外対象とする
    /// </summary>
    public class ConnectedDevice
    {
        public ConnectedDevice() 
        { 
            Serial = string.Empty;
            LastConnectedTime = string.Empty;
        }

        [XmlElement]
        public string Serial { get; set; }

        [XmlElement]
        public string LastConnectedTime { set; get; }
    }
}
