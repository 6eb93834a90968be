/*
 * Loads the shipped register address definition from the test output's Data folder and checks each
 * item's data type, address range and register count. It then checks that every ID listed in
 * DRegister.xaml resolves to an item, expanding {0} templates over channels 1 to 8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Welbetor.VZeroSettings.Managers.CommunicationManager;
using Xunit;

namespace Welbetor.VZeroSettings.Tests
{
    /// <summary>
    /// start: the shipped register address definition loads and is valid; every register access
    /// goes through an ID that the definition holds.
    /// </summary>
    public class AddressDefinitionTests
    {
        /// <summary>
        /// Data files are read from beside the test assembly, so they must be copied to the output
        /// directory.
        /// </summary>
        private static readonly string DataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        /// <summary>
        /// Registers per value for each type ValidateAddress accepts; String sizes come from
        /// UpperLimit.
        /// </summary>
        private static readonly Dictionary<string, int> RegisterCount = new Dictionary<string, int>
        {
            { "Byte", 1 }, { "SByte", 1 }, { "Int16", 1 }, { "UInt16", 1 },
            { "Int32", 2 }, { "UInt32", 2 }, { "Single", 2 }, { "Double", 4 },
            { "String", 0 },
        };

        private static AddressDefinition LoadAddress()
        {
            // A failed TryLoad fails the test here instead of handing a null definition to the
            // callers.
            Assert.True(AddressDefinition.TryLoad(Path.Combine(DataPath, "Address.yvas"), out var definition));
            return definition;
        }

        [Fact]
        public void ShippedAddressDefinition_Loads_WithValidItems()
        {
            var items = LoadAddress().Items.Cast<Item>().ToList();
            Assert.NotEmpty(items);

            foreach (var item in items)
            {
                Assert.True(RegisterCount.ContainsKey(item.DataType), $"{item.ID}: {item.DataType}");
                // Addresses must fit the 16-bit Modbus range, and an item may not end before it
                // starts.
                Assert.InRange(item.StartAddress, 0, 65535);
                Assert.InRange(item.EndAddress, item.StartAddress, 65535);

                // The count is inclusive: an Int32 at addresses 100 to 101 spans 2 registers,
                // matching RegisterCount.
                int registers = item.EndAddress - item.StartAddress + 1;
                if (item.DataType == "String")
                {
                    int bytes = int.Parse(item.UpperLimit);
                    // For String, UpperLimit holds the byte size and must parse as an int. Each
                    // register holds two bytes, so 16 registers allow 32 bytes, and every string
                    // is also capped at 33.
                    Assert.True(bytes <= 2 * registers && bytes <= 33, $"{item.ID}: {bytes} bytes in {registers} registers");
                }
                else
                {
                    Assert.True(RegisterCount[item.DataType] == registers, $"{item.ID}: {registers} registers for {item.DataType}");
                }
            }
        }

        [Fact]
        public void EveryDRegisterValue_NamesAnAddressItem()
        {
            var definition = LoadAddress();
            var values = XDocument.Load(Path.Combine(DataPath, "DRegister.xaml")).Root.Elements().Select(e => e.Value).ToList();
            Assert.NotEmpty(values);

            foreach (var value in values)
            {
                // A value containing {0} is a per-channel template: X{0} is checked as X1 through
                // X8.
                var ids = value.Contains("{0}")
                    ? Enumerable.Range(1, 8).Select(ch => string.Format(value, ch))
                    : new[] { value };

                foreach (var id in ids)
                {
                    Assert.True(definition.GetItem(id) != null, $"no item {id}");
                }
            }
        }
    }
}
