/*
 * Exercises the Modbus RTU and TCP client classes without running their constructors. Instances
 * come from GetUninitializedObject, with the private fields the tested paths use set by
 * reflection. Frame tests check the CRC, data extraction from normal and exception replies, and
 * the RTU response length. TCP response tests run against a loopback listener that writes reply
 * frames by hand, covering a zero timeout and a reply arriving after an earlier request gave up.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Welbetor.VZeroSettings.Managers.CommunicationManager;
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
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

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
            // For 01 03 04 plus four data bytes and two CRC bytes, GetData skips the address,
            // function and byte count and drops the CRC.
            var reply = new ModbusRtuLibClass.ModbusRtuDu(new byte[] { 0x01, 0x03, 0x04, 0x12, 0x34, 0x56, 0x78, 0xAA, 0xBB });
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, reply.GetData());

            // For an RTU exception frame (function 0x83), GetData returns the address and
            // function, not the exception code.
            var exception = new ModbusRtuLibClass.ModbusRtuDu(new byte[] { 0x01, 0x83, 0x02, 0xAA, 0xBB });
            Assert.Equal(new byte[] { 0x01, 0x83 }, exception.GetData());
        }

        [Fact]
        public void RtuResponseSize_InputRegisterReply_ByByteCount_WriteCoilsEcho_IsEightBytes()
        {
            // The constructor reaches Framework; CalcResponseSize reads only the bytes it is given.
            var rtu = FormatterServices.GetUninitializedObject(typeof(ModbusRtuLibClass));
            // CalcResponseSize is private, so it is looked up with the NonPublic instance flags
            // and invoked on the uninitialized object.
            var size = typeof(ModbusRtuLibClass).GetMethod("CalcResponseSize", Private);
            // Function 4 with byte count 4: 3 + 4 + 2 CRC bytes.
            Assert.Equal(9, size.Invoke(rtu, new object[] { new byte[] { 0x01, 0x04, 0x04, 0x12 }, 4 }));
            // Function 15 echoes start and quantity: 01 0F 00 00 00 0A plus CRC.
            Assert.Equal(8, size.Invoke(rtu, new object[] { new byte[] { 0x01, 0x0F, 0x00, 0x00 }, 4 }));
        }

        [Fact]
        public void RtuWriteProc_AfterARefusedWrite_TheNextIsNotBusy()
        {
            // Only the fields WriteProcModbusRtu touches before refusing are set: logger, lock and
            // state.
            var rtu = FormatterServices.GetUninitializedObject(typeof(ModbusRtuLibClass));
            typeof(ModbusRtuLibClass).GetField("_logger", Private).SetValue(rtu, FormatterServices.GetUninitializedObject(typeof(LogManager)));
            typeof(ModbusRtuLibClass).GetField("_stateLock", Private).SetValue(rtu, new object());
            var state = typeof(ModbusRtuLibClass).GetField("_instanceState", Private);
            state.SetValue(rtu, Enum.ToObject(state.FieldType, 1)); // WaitingSendCommand: connected
            var write = typeof(ModbusRtuLibClass).GetMethod("WriteProcModbusRtu", Private);
            // Two registers need 4 bytes; 3 are refused before anything is sent.
            var args = new object[] { (byte)1, Commons.Const.CommonConst.ReadDataType.HREG, 0, 2, new byte[3], null };
            // The same call is made twice. The second must again be an argument error rather than
            // busy, so the first refusal must not leave the instance marked as in use.
            Assert.Equal((int)Commons.Const.CommonConst.Result.Argument_Error, write.Invoke(rtu, args));
            Assert.Equal((int)Commons.Const.CommonConst.Result.Argument_Error, write.Invoke(rtu, args));
        }

        [Fact]
        public void TcpAdu_RegisterReply_GivesDataBytes_ExceptionReply_GivesExceptionCode()
        {
            // MBAP header: transaction id 7, protocol 0, length 7, counting the unit id, function,
            // byte count and four data bytes.
            var reply = new ModbusTcpLibClass.ModbusTcpAdu(new byte[] { 0x00, 0x07, 0x00, 0x00, 0x00, 0x07, 0x01, 0x03, 0x04, 0x12, 0x34, 0x56, 0x78 });
            Assert.Equal(7, reply.Header.TransactionIdentifier);
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, reply.GetData());

            var exception = new ModbusTcpLibClass.ModbusTcpAdu(new byte[] { 0x00, 0x07, 0x00, 0x00, 0x00, 0x03, 0x01, 0x83, 0x02 });
            // Unlike the RTU frame, the TCP exception reply yields only its exception code, 0x02.
            Assert.Equal(new byte[] { 0x02 }, exception.GetData());
        }

        [Fact]
        public void TcpRead_RefusedWithNullBuffer_ReturnsArgumentError()
        {
            var tcp = NewTcp();
            byte[] buffer = null;
            // NewTcp() leaves the TCP client null here; the read is expected to be refused from
            // its arguments alone.
            Assert.Equal((int)Managers.CommunicationManager.Result.Argument_Error, tcp.ReadModbusTcp(1, (byte)Managers.CommunicationManager.Modbus.ModbusCommon.DataType.HoldingRegisters, 0, 0, ref buffer));
        }

        [Fact]
        public void TcpResponse_TimeoutZero_WaitsForALateReply()
        {
            WithDevice((tcp, device) =>
            {
                // Both settings are zero. The test expects a zero timeout to keep waiting for the
                // reply written 200 ms later.
                tcp.SettingModbusTcp(0, 0);
                // Reply for transaction 7: length 5 covers the unit id, function 3, byte count 2
                // and data 12 34.
                var reply = new byte[] { 0x00, 0x07, 0x00, 0x00, 0x00, 0x05, 0x01, 0x03, 0x02, 0x12, 0x34 };
                Task.Run(() => { Thread.Sleep(200); device.Write(reply, 0, reply.Length); });
                Assert.Equal(new byte[] { 0x12, 0x34 }, GetResponseAdu(tcp, 7).GetData());
            });
        }

        [Fact]
        public void TcpResponse_AfterARetryOut_NextRequestGetsItsReply()
        {
            WithDevice((tcp, device) =>
            {
                tcp.SettingModbusTcp(1, 100);
                // No reply is written for transaction 6, so the request gives up with
                // RetryOutException.
                Assert.Throws<RetryOutException>(() => GetResponseAdu(tcp, 6));
                var reply = new byte[] { 0x00, 0x07, 0x00, 0x00, 0x00, 0x05, 0x01, 0x03, 0x02, 0x12, 0x34 };
                // The reply for 7 arrives after 6 was abandoned. The next request must match it by
                // transaction id despite the earlier failure.
                device.Write(reply, 0, reply.Length);
                Assert.Equal(new byte[] { 0x12, 0x34 }, GetResponseAdu(tcp, 7).GetData());
            });
        }

        /// <summary>Runs body with a TCP client connected to a local listener that stands for the device.</summary>
        private static void WithDevice(Action<ModbusTcpLibClass, NetworkStream> body)
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
                using (var device = listener.AcceptTcpClient())
                {
                    // The client end goes to the library and the accepted end plays the device.
                    // Both are disposed when body returns.
                    body(NewTcp(client), device.GetStream());
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// A TCP client built without its constructor, which reaches Framework; the logger is a
        /// LogManager at the low log level, which records no debug lines.
        /// </summary>
        private static ModbusTcpLibClass NewTcp(TcpClient client = null)
        {
            var tcp = (ModbusTcpLibClass)FormatterServices.GetUninitializedObject(typeof(ModbusTcpLibClass));
            // Only the logger, lock and TCP client are set; every other field stays at its default
            // value.
            typeof(ModbusTcpLibClass).GetField("_logger", Private).SetValue(tcp, FormatterServices.GetUninitializedObject(typeof(LogManager)));
            typeof(ModbusTcpLibClass).GetField("_settingLock", Private).SetValue(tcp, new object());
            typeof(ModbusTcpLibClass).GetField("_tcpClientInstance", Private).SetValue(tcp, client);
            return tcp;
        }

        /// <summary>Sends a read of one holding register under the given transaction id and waits for its reply.</summary>
        private static ModbusTcpLibClass.ModbusTcpAdu GetResponseAdu(ModbusTcpLibClass tcp, ushort transactionId)
        {
            // The transaction id goes in the low byte only, so ids above 255 are truncated. Then
            // come length 6, unit 1, function 3, start 0 and quantity 1.
            var request = new byte[] { 0x00, (byte)transactionId, 0x00, 0x00, 0x00, 0x06, 0x01, 0x03, 0x00, 0x00, 0x00, 0x01 };
            try
            {
                return (ModbusTcpLibClass.ModbusTcpAdu)typeof(ModbusTcpLibClass).GetMethod("GetResponseAdu", Private).Invoke(tcp, new object[] { transactionId, request });
            }
            catch (TargetInvocationException e)
            {
                // Unwraps the reflection wrapper so Assert.Throws sees RetryOutException itself.
                throw e.InnerException;
            }
        }
    }
}
