/*
 * Describes an address definition read from a UTF-16 XML file: a General section with a format
 * version, plus an untyped list of Item entries looked up by ID. TryLoad builds the whole object
 * through XmlSerializer, and GetItem then searches the loaded list. The constructor's defaults
 * stand for any element the XML leaves out.
 */
using Welbetor.VZeroSettings.Commons;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Welbetor.VZeroSettings.Managers.CommunicationManager
{
    [Serializable]
    public class AddressDefinition
    {
        /// <summary>
        /// XmlArrayItem tells the serializer that each array element is an Item, so on load the
        /// ArrayList holds Item objects.
        /// </summary>
        [XmlArrayItem(typeof(Item))]
        public ArrayList Items;

        public AddressDefinition()
        {
            AddressDefinitionGeneral = new AddressDefinitionGeneral();
            Items = new ArrayList();
        }

        [XmlElement("General")]
        public AddressDefinitionGeneral AddressDefinitionGeneral { get; set; }

        public static bool TryLoad(string path, out AddressDefinition addressDefinition)
        {
            // Any failure, such as a missing file or malformed XML, is swallowed, and the caller
            // gets false with a null result.
            addressDefinition = null;
            try
            {
                var serializer = new XmlSerializer(typeof(AddressDefinition));
                using (var sr = new System.IO.StreamReader(path, new UnicodeEncoding()))
                {
                    addressDefinition = (AddressDefinition)serializer.Deserialize(sr);
                    return true;
                }
            }
            catch (Exception) { }

            return false;
        }

        public Item GetItem(string id)
        {
            // ToArray(Type) copies the list into an Item[] and throws InvalidCastException if any
            // element is not an Item. Find returns the first Item with a matching ID, or null.
            List<Item> items = new List<Item>(Items.ToArray(typeof(Item)) as Item[]);

            return items.Find(item => item.ID == id);
        }
    }

    public class AddressDefinitionGeneral
    {
        public AddressDefinitionGeneral()
        {
            AddressVersion = Const.Default.AddressVersion;
        }

        [XmlElement]
        public string AddressVersion { get; set; }

        #region 定数
        public class Const
        {
            public Const()
            {
            }

            public class Default
            {
                /// <summary>
                /// 定義ファイルバージョン
                /// </summary>
                public const string AddressVersion = "R1.00.01";

                public Default()
                {
                }
            }
        }

        #endregion
    }
}
