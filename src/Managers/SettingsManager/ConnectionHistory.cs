/*
 * A settings record, read and written through XmlSerializer, that pairs a history count with a
 * connected device. The parameterless constructor sets the count to 10 and creates an empty
 * ConnectedDevice, so neither is left null before XML values replace them.
 */
using System.Xml.Serialization;

namespace Welbetor.VZeroSettings.Managers.SettingsManager
{
    public class ConnectionHistory
    {
        public ConnectionHistory()
        {
            HistoryNum = Const.Default.HistoryNum;
            ConnectedDevice = new ConnectedDevice();
        }

        [XmlElement()]
        public int HistoryNum { get; set; }

        [XmlElement()]
        public ConnectedDevice ConnectedDevice { get; set; }

        public class Const
        {
            public class Default
            {
                public const int HistoryNum = 10;
            }
        }
    }
}
