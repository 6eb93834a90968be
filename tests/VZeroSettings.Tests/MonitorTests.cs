using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.TaskManager;
using Xunit;

namespace Welbetor.VZeroSettings.Tests
{
    /// <summary>
    /// monitor: the 48-byte PV_CH1 block read, as Monitor decodes it on each sampling tick.
    /// </summary>
    public class MonitorTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        [Fact]
        public void BlockReply_GivesEachChannelsValue_ScaledByItsDecimalPoint()
        {
            var monitor = new Monitor();
            typeof(Monitor).GetMethod("InitializeDataBuffer", Private).Invoke(monitor, new object[] { 1 });
            var settings = (Dictionary<int, ChSettings>)typeof(Monitor).GetField("SettingsDic", Private).GetValue(monitor);
            settings[1].DecimalPointPosition = 1;
            settings[2].DecimalPointPosition = 2;

            // 8 x (big-endian Int32 value, 2-byte status): CH1 raw 7, CH2 raw -51, the rest 0.
            var block = new List<byte> { 0, 0, 0, 7, 0, 0, 0xFF, 0xFF, 0xFF, 0xCD, 0, 0 };
            block.AddRange(Enumerable.Repeat((byte)0, 36));
            typeof(Monitor).GetMethod("ParseDataList", Private).Invoke(monitor, new object[] { block });

            var values = (Queue<double>[])typeof(Monitor).GetField("TempQueue", Private).GetValue(monitor);
            // The monitor tab shows the value through ConvertToFloatString (StandardTabItemContent).
            Assert.Equal("0.7", Util.ConvertToFloatString(1, (decimal)values[0].Peek()));
            Assert.Equal("-0.51", Util.ConvertToFloatString(2, (decimal)values[1].Peek()));
            Assert.Equal(0d, values[2].Peek());
        }
    }
}
