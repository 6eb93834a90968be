/*
 * Records the tool and address version strings written with each device settings file. The
 * parameterless constructor is the one XmlSerializer and DeviceSettings use.
 */
using System.Xml.Serialization;

namespace Welbetor.VZeroSettings.Managers.SettingsManager
{
    public class DeviceSettingsGeneral
    {
        /// <summary>
        /// Each argument falls back to "R1.00.01" on its own when null or empty. For example, ("",
        /// "R2") gives ToolVersion "R1.00.01" and AddressVersion "R2". A call with no arguments
        /// binds to the parameterless overload, not to this one.
        /// </summary>
        public DeviceSettingsGeneral(string toolVersion = null, string addressVersion = null)
        {
            if (string.IsNullOrEmpty(toolVersion))
            {
                ToolVersion = "R1.00.01";
            }
            else
            {
                ToolVersion = toolVersion;
            }

            if (string.IsNullOrEmpty(addressVersion))
            {
                AddressVersion = "R1.00.01";
            }
            else
            {
                AddressVersion = addressVersion;
            }
        }

        /// <summary>
        /// Takes the current application and address versions from Commons.Const.
        /// </summary>
        public DeviceSettingsGeneral()
        {
            ToolVersion = Commons.Const.APP_VERSION;
            AddressVersion = Commons.Const.ADDR_VERSION;
        }

        [XmlElement()]
        public string ToolVersion { get; set; }

        [XmlElement()]
        public string AddressVersion { get; set; }
    }
}
