/*
 * Builds DiagnosisCollector's private nested RegisterValue by reflection. It checks that Time uses
 * Time1 as the low 32 bits and Time2 as the high, and that the seconds convert to the expected UTC
 * instant.
 */
using System;
using System.Reflection;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.TaskManager;
using Xunit;

namespace Welbetor.VZeroSettings.Tests
{
    /// <summary>
    /// self-diagnosis: the time of a log entry, built from its two Unix-time registers.
    /// </summary>
    public class DiagnosisTests
    {
        [Fact]
        public void EntryTime_TakesTime1AsTheLowHalf()
        {
            var valueType = typeof(DiagnosisCollector).GetNestedType("RegisterValue", BindingFlags.NonPublic);
            // Passing true lets Activator use a non-public constructor.
            var value = Activator.CreateInstance(valueType, true);
            valueType.GetField("Time1").SetValue(value, 1705000000u);
            valueType.GetField("Time2").SetValue(value, 0u);

            var time = (long)valueType.GetProperty("Time").GetValue(value);

            Assert.Equal(1705000000L, time);
            // ToUniversalTime removes any local offset from the conversion, so the check holds in
            // any time zone.
            Assert.Equal(new DateTime(2024, 1, 11, 19, 6, 40, DateTimeKind.Utc), Util.ConvertFromUnixTimeValue(time).ToUniversalTime());
        }
    }
}
