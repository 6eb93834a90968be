/*
 * Holds a device's general info and a list of Settings entries, and saves or loads them as UTF-16
 * XML files. TryLoad and TrySave turn every exception into a false result, so callers only learn
 * success or failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Welbetor.VZeroSettings.Managers.SettingsManager
{
    [Serializable]
    public class DeviceSettings
    {
        public DeviceSettings()
        {
            DeviceSettingsGeneral = new DeviceSettingsGeneral();
            Settings = new List<Settings>();
        }

        [XmlElement()]
        public DeviceSettingsGeneral DeviceSettingsGeneral { get; set; }

        [XmlElement()]
        public List<Settings> Settings { get; set; }


        /// <summary>
        /// Properties marked XmlIgnore are never written to the file, so a loaded instance has
        /// SerialNumber null and LastConnectedTime 0 until the caller sets them.
        /// </summary>
        [XmlIgnore]
        public string SerialNumber { get; set; }

        [XmlIgnore]
        public long LastConnectedTime { get; set; }

        /// <summary>
        /// On any failure, such as a missing file or bad XML, the exception is swallowed,
        /// deviceSettings stays null and false is returned.
        /// </summary>
        public static bool TryLoad(string path, out DeviceSettings deviceSettings)
        {
            deviceSettings = null;

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DeviceSettings));

                // The file is read as UnicodeEncoding (UTF-16), the same encoding TrySave writes
                // with.
                using (var reader = new StreamReader(path, new UnicodeEncoding()))
                {
                    deviceSettings = (DeviceSettings)serializer.Deserialize(reader);
                    return true;
                }
            }
            catch (Exception) { }

            return false;
        }

        public bool TrySave(string path)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DeviceSettings));

                // The false argument overwrites any existing file instead of appending to it.
                using (var writer = new StreamWriter(path, false, new UnicodeEncoding()))
                {
                    serializer.Serialize(writer, this);
                }
                return true;
            }
            catch (Exception) { }

            return false;
        }
    }
}
