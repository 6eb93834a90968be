/*
 * Describes one register entry of the address definition as read by XmlSerializer: an ID
 * attribute, start and end addresses, a data type name, and upper and lower limits kept as
 * strings. CommunicationManager looks entries up by ID, and ValidateAddress accepts only nine type
 * names and addresses within 0–65535.
 */
using System.Xml.Serialization;
using Welbetor.VZeroSettings.Commons;

namespace Welbetor.VZeroSettings.Managers.CommunicationManager
{
    public class Item
    {
        /// <summary>
        /// ID
        /// </summary>
        [XmlAttribute]
        public string ID { get; set; }

        /// <summary>
        /// 開始番地
        /// </summary>
        [XmlElement]
        public int StartAddress { get; set; }

        /// <summary>
        /// 終了番地
        /// </summary>
        [XmlElement]
        public int EndAddress { get; set; }

        /// <summary>
        /// データ型
        /// </summary>
        [XmlElement]
        public string DataType { get; set; }

        /// <summary>
        /// 上限
        /// </summary>
        [XmlElement]
        public string UpperLimit { get; set; }

        /// <summary>
        /// 下限
        /// </summary>
        [XmlElement]
        public string LowerLimit { get; set; }

        public class Const
        {
            public class Default
            {
                public const string DataType              = "Int32";
            }
        }

        public Item()
        {
            // XmlSerializer runs this constructor before reading the elements, so an entry without
            // a DataType keeps "Int32", a name that ValidateAddress accepts.
            this.DataType = Item.Const.Default.DataType;
        }
    }
}
