/*
 * One setting entry: only ID (as an attribute) and Value go into the XML. The type and limits are
 * copied from an Item and never persisted.
 */
using System.Xml.Serialization;
using Welbetor.VZeroSettings.Managers.CommunicationManager;

namespace Welbetor.VZeroSettings.Managers.SettingsManager
{
    public class Settings
    {
        [XmlAttribute()]
        public string ID { get; set; }

        /// <summary>
        /// Only the Item constructor can change this, so an entry created by deserialization always
        /// reports "Int32".
        /// </summary>
        [XmlIgnore()]
        public string DataType { get; private set; } = "Int32";

        [XmlElement()]
        public string Value { get; set; }

        [XmlIgnore()]
        public int Order { get; set; }

        [XmlIgnore()]
        public string UpperLimit { get; set; } = string.Empty;

        [XmlIgnore()]
        public string LowerLimit { get; set; } = string.Empty;

        /// <summary>
        /// Used by XmlSerializer. ID and Value start empty rather than null.
        /// </summary>
        public Settings()
        {
            ID = string.Empty;
            Value = string.Empty;
        }

        public Settings(Item item, string value)
        {
            ID = item.ID;
            Value = value;
            DataType = item.DataType;
            UpperLimit = item.UpperLimit;
            LowerLimit = item.LowerLimit;
        }

        /// <summary>
        /// The overload is chosen by the out variable's type. Each wraps the framework TryParse
        /// with the current culture, so "1.5" fails as int but can succeed as double.
        /// </summary>
        public static bool TryParse(string source, out int value)
        {
            return int.TryParse(source, out value);
        }

        public static bool TryParse(string source, out bool value)
        {
            return bool.TryParse(source, out value);
        }

        public static bool TryParse(string source, out double value)
        {
            return double.TryParse(source, out value);
        }
    }
}
