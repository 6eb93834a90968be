/*
 * Holds a retry count and a response timeout in milliseconds, one set for Ethernet and one for
 * USB, as XML elements; Connect and FirmupdateConnect pass the set for the current connection
 * method to the wrapper.
 */
using System.Xml.Serialization;

namespace Welbetor.VZeroSettings.Managers.CommunicationManager
{
    public class ComRecoverySettings
    {
        [XmlElement]
        public ComRecoverySetting Ether { get; set; }

        [XmlElement]
        public ComRecoverySetting USB { get; set; }

        public ComRecoverySettings()
        {
            this.Ether = new ComRecoverySetting();
            this.USB = new ComRecoverySetting();
        }
    }
    public class ComRecoverySetting
    {
        /// <summary>
        /// リトライ回数
        /// </summary>
        [XmlElement]
        public int Retry { get; set; }

        /// <summary>
        /// Response受信までの時間（ミリ秒）
        /// </summary>
        [XmlElement]
        public int Timeout { get; set; }

        public ComRecoverySetting()
        {
            // Values the XML leaves out keep these defaults: 3 retries and 500 ms.
            this.Retry = 3;
            this.Timeout = 500;
        }
    }
}
