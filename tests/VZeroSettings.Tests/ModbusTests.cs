using System.Reflection;
using System.Runtime.Serialization;
using Welbetor.VZeroSettings.Managers.CommunicationManager.Modbus.ModbusRTU;
using Welbetor.VZeroSettings.Managers.CommunicationManager.Modbus.ModbusTCP;
using Welbetor.VZeroSettings.Managers.LogManager;
using Xunit;

namespace Welbetor.VZeroSettings.Tests
{
    /// <summary>
    /// connect: the frames every register access sends and receives.
    /// </summary>
    public class ModbusTests
    {
        [Fact]
        public void CalcCrc_ReadRequest_GivesKnownCrc()
        {
            // 01 03 00 00 00 0A has the Modbus CRC 0xCDC5, sent C5 CD; CalcCrc returns it swapped.
            var frame = new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A };
            Assert.Equal(0xC5CD, ModbusRtuLibClass.CalcCrc(frame, frame.Length));
        }

        [Fact]
        public void RtuDu_RegisterReply_GivesDataBytes_ExceptionReply_GivesAddressAndFunction()
        {
            var reply = new ModbusRtuLibClass.ModbusRtuDu(new byte[] { 0x01, 0x03, 0x04, 0x12, 0x34, 0x56, 0x78, 0xAA, 0xBB });
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, reply.GetData());

            var exception = new ModbusRtuLibClass.ModbusRtuDu(new byte[] { 0x01, 0x83, 0x02, 0xAA, 0xBB });
            Assert.Equal(new byte[] { 0x01, 0x83 }, exception.GetData());
        }

        [Fact]
        public void RtuResponseSize_InputRegisterReply_ByByteCount_WriteCoilsEcho_IsEightBytes()
        {
            // The constructor reaches Framework; CalcResponseSize reads only the bytes it is given.
            var rtu = FormatterServices.GetUninitializedObject(typeof(ModbusRtuLibClass));
            var size = typeof(ModbusRtuLibClass).GetMethod("CalcResponseSize", BindingFlags.NonPublic | BindingFlags.Instance);
            // Function 4 with byte count 4: 3 + 4 + 2 CRC bytes.
            Assert.Equal(9, size.Invoke(rtu, new object[] { new byte[] { 0x01, 0x04, 0x04, 0x12 }, 4 }));
            // Function 15 echoes start and quantity: 01 0F 00 00 00 0A plus CRC.
            Assert.Equal(8, size.Invoke(rtu, new object[] { new byte[] { 0x01, 0x0F, 0x00, 0x00 }, 4 }));
        }

        [Fact]
        public void TcpAdu_RegisterReply_GivesDataBytes_ExceptionReply_GivesExceptionCode()
        {
            var reply = new ModbusTcpLibClass.ModbusTcpAdu(new byte[] { 0x00, 0x07, 0x00, 0x00, 0x00, 0x07, 0x01, 0x03, 0x04, 0x12, 0x34, 0x56, 0x78 });
            Assert.Equal(7, reply.Header.TransactionIdentifier);
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, reply.GetData());

            var exception = new ModbusTcpLibClass.ModbusTcpAdu(new byte[] { 0x00, 0x07, 0x00, 0x00, 0x00, 0x03, 0x01, 0x83, 0x02 });
            Assert.Equal(new byte[] { 0x02 }, exception.GetData());
        }

        [Fact]
        public void TcpRead_RefusedWithNullBuffer_ReturnsArgumentError()
        {
            var tcp = NewTcp();
            byte[] buffer = null;
            Assert.Equal((int)Managers.CommunicationManager.Result.Argument_Error, tcp.ReadModbusTcp(1, (byte)Managers.CommunicationManager.Modbus.ModbusCommon.DataType.HoldingRegisters, 0, 0, ref buffer));
        }

        /// <summary>
        /// A TCP client built without its constructor, which reaches Framework; the logger is a
        /// LogManager at the low log level, which records no debug lines.
        /// </summary>
        private static ModbusTcpLibClass NewTcp()
        {
            var tcp = (ModbusTcpLibClass)FormatterServices.GetUninitializedObject(typeof(ModbusTcpLibClass));
            typeof(ModbusTcpLibClass).GetField("_logger", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tcp, FormatterServices.GetUninitializedObject(typeof(LogManager)));
            return tcp;
        }
    }
}
