using System.Xml.Serialization;

namespace Welbetor.VZeroSettings.Managers.SettingsManager
{
    public class Ether
    {
        public Ether()
        {
            IP = Const.Default.IP;
            TcpPort = Const.Default.TcpPort;
            // Serial starts as an empty string rather than null.
            Serial = string.Empty;
        }

        [XmlElement()]
        public string IP { get; set; }

        [XmlElement()]
        public int TcpPort { get; set; }

        [XmlElement()]
        public string Serial { get; set; }

        public class Const
        {
            public class Default
            {
                public const string IP = "192.168.1.1";
                public const int TcpPort = 502;
            }
        }
    }
}
