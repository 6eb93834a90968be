/*
 * The last connection used. The XML-serialized Type string selects a method, defaulting to "USB",
 * alongside Ether and USB parameter objects.
 */
using System.Xml.Serialization;

namespace Welbetor.VZeroSettings.Managers.SettingsManager
{
    public class LastConnection
    {
        public LastConnection()
        {
            // Both sub-objects are created whatever Type holds, and nothing here limits Type to
            // particular values.
            Type = Const.Default.ConnectionMethod;
            Ether = new Ether();
            USB = new USB();
        }

        [XmlElement()]
        public string Type { get; set; }

        [XmlElement()]
        public Ether Ether { get; set; }

        [XmlElement()]
        public USB USB { get; set; }

        public class Const
        {
            public class Default
            {
                public const string ConnectionMethod = "USB";
            }
        }
    }
}
