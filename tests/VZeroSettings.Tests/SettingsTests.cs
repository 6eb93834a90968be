/*
 * Checks register byte parsing by type name, the input-validation string extensions, and a
 * DeviceSettings save and reload through a temporary file. It also checks that IsContainFUnit
 * turns true only once a unit setting names Fahrenheit.
 */
using System.IO;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.SettingsManager;
using Xunit;

namespace Welbetor.VZeroSettings.Tests
{
    /// <summary>
    /// settings read and edit, save to a file and load it, language rule.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void ParseByTypename_ReadsBigEndianRegisterBytes()
        {
            // Register bytes are big-endian: 12 34 reads as 0x1234, FF FF FF FE as -2, and 3F C0
            // 00 00 as the IEEE single 1.5.
            Assert.Equal((ushort)0x1234, Util.ParseByTypename(Const.TYPE_UINT16, new byte[] { 0x12, 0x34 }));
            Assert.Equal(-2, Util.ParseByTypename(Const.TYPE_INT32, new byte[] { 0xFF, 0xFF, 0xFF, 0xFE }));
            Assert.Equal(1.5f, Util.ParseByTypename(Const.TYPE_SINGLE, new byte[] { 0x3F, 0xC0, 0x00, 0x00 }));
            // A byte register holds the value in its low (last) byte.
            Assert.Equal((byte)17, Util.ParseByTypename(Const.TYPE_UINT8, new byte[] { 0x00, 0x11 }));
        }

        [Fact]
        public void InputChecks_AcceptTheirCharactersOnly()
        {
            // Each check accepts only its own characters: a letter fails the IP check, colons fail
            // the MAC check, exponent notation fails the number check, and non-ASCII text fails
            // IsAsciiOnly.
            Assert.True("192.168.0.1".IsIPElementInput());
            Assert.False("192.168.0.a".IsIPElementInput());
            Assert.True("00-1A-2b-3C-4d-5E".IsMACElementInput());
            Assert.False("00:1A:2B:3C:4D:5E".IsMACElementInput());
            Assert.True("-12.5".IsNumberInput());
            Assert.False("1e5".IsNumberInput());
            Assert.True("User 1~".IsAsciiOnly());
            Assert.False("ユーザー".IsAsciiOnly());
            // TrimEnd0 strips trailing NUL characters.
            Assert.Equal("AB", "AB\0\0".TrimEnd0());
        }

        [Fact]
        public void DeviceSettings_SavedFile_LoadsBack_OtherFile_IsRefused()
        {
            // GetTempFileName creates an empty file, and finally deletes it whether or not an
            // assert fails.
            var path = Path.GetTempFileName();
            try
            {
                var settings = new DeviceSettings();
                settings.Settings.Add(new Settings { ID = "VZ_TAG", Value = "タグ" });
                settings.Settings.Add(new Settings { ID = "UNIT_CH1", Value = "0" });
                Assert.True(settings.TrySave(path));

                Assert.True(DeviceSettings.TryLoad(path, out var loaded));
                // Settings come back in saved order, and the Japanese value survives the round
                // trip.
                Assert.Equal(new[] { "VZ_TAG", "UNIT_CH1" }, loaded.Settings.ConvertAll(s => s.ID));
                Assert.Equal("タグ", loaded.Settings[0].Value);

                // Arbitrary text makes TryLoad return false rather than throw.
                File.WriteAllText(path, "not a settings file");
                Assert.False(DeviceSettings.TryLoad(path, out _));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void IsContainFUnit_IsTrueOnlyWithAFahrenheitChannel()
        {
            var settings = new DeviceSettings();
            settings.Settings.Add(new Settings { ID = "UNIT_CH1", Value = "0" });
            // IN_CH2 with value 1 is not a unit setting, so the result stays false until UNIT_CH2
            // is 1.
            settings.Settings.Add(new Settings { ID = "IN_CH2", Value = "1" });
            Assert.False(SettingsManager.IsContainFUnit(settings));

            settings.Settings.Add(new Settings { ID = "UNIT_CH2", Value = "1" });
            Assert.True(SettingsManager.IsContainFUnit(settings));
        }
    }
}
