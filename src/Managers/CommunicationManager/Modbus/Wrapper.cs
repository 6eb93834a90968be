/*
 * Wraps either a Modbus TCP or a Modbus RTU library object behind one set of calls, choosing
 * between them each time by comparing the stored connection method with ConnectionMethodEther.
 * Connect creates the matching library object, the register read and write methods look up an
 * item's address range by id and forward it to that object, and Disconnect releases it. Request
 * and Response send and receive CR-terminated ASCII text over the same connection, and
 * WriteCommand pairs them to check the reply. Connect must run first, since the other calls
 * dereference the field it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using static Welbetor.VZeroSettings.Commons.Const;
using Welbetor.VZeroSettings.Managers.CommunicationManager.Modbus.ModbusRTU;
using Welbetor.VZeroSettings.Managers.CommunicationManager.Modbus.ModbusTCP;

namespace Welbetor.VZeroSettings.Managers.CommunicationManager.Modbus
{
    public class Wrapper
    {
        #region Const Declaration
        /// <summary>
        /// Device address 1 is passed as the slave address in every register read and write below.
        /// </summary>
        public class Const
        {
            public const int VenusZeroAddress = 1;

            public class Function
            {
                public const byte READ_REGISTER = 0x03;
                public const byte WRITE_REGISTER = 0x03;
            }
        }
        #endregion

        #region Private Member Variable Declaration
        /// <summary>
        /// Only stores settings and opens nothing: Connect hands Timeout and RetryCount to the
        /// library, and Request also uses Timeout as the TCP write timeout. With the default "USB",
        /// the serial path is taken unless that string equals ConnectionMethodEther.
        /// </summary>
        public Wrapper(string connectionMethod = "USB", int timeout = 0, int retryCount = 0)
        {
            ConnectionMethod = connectionMethod;
            Timeout = timeout;
            RetryCount = retryCount;
        }

        /// <summary>
        /// A Connect call sets at most one of these, matching IsEthernetConnection, and Disconnect
        /// clears both.
        /// </summary>
        private ModbusRTUEx mModbusRtuLib;
        private ModbusTcpEx mModbusTcpLib;
        #endregion

        #region Private Properties
        private String ConnectionMethod
        {
            get;
            set;
        }

        private int Timeout
        {
            get; set;
        }

        private int RetryCount
        {
            get; set;
        }
        #endregion

        #region Public Method

        /// <summary>
        /// Builds a new library object on every call, configured with the stored retry count and
        /// timeout. It connects to the IP and TCP port from the settings, or to the serial device
        /// name and baud rate. Returns true only for Result.OK, and any exception yields false.
        /// </summary>
        public bool Connect()
        {
            Result result = Result.OK;

            try
            {
                SettingsManager.SettingsManager settingsManager = Framework.Instance.SettingsManager;
                CommunicationManager communicationManager = Framework.Instance.CommunicationManager;

                if (IsEthernetConnection)
                {
                    mModbusTcpLib = new ModbusTcpEx();
                    mModbusTcpLib.SettingModbusTcp(RetryCount, Timeout);
                    result = (Result)mModbusTcpLib.ConnectModbusTcp(settingsManager.IP, (ushort)communicationManager.TcpPort);
                }
                else
                {
                    mModbusRtuLib = new ModbusRTUEx();
                    mModbusRtuLib.SettingModbusRtu(RetryCount, Timeout);
                    result = (Result)mModbusRtuLib.ConnectModbusRtu(Const.VenusZeroAddress, settingsManager.DeviceName, communicationManager.BaudRate);
                }

                return result.Equals(Result.OK);
            }
            catch (Exception) { }
            return false;
        }

        public bool Disconnect(bool isSimplyDisconnect = false)
        {
            Result result = Result.OK;
            try
            {
                if (!isSimplyDisconnect)
                {
                    CommunicationManager communicationManager = Framework.Instance.CommunicationManager;
                    // Unless isSimplyDisconnect is true, eighteen zero bytes are written to the
                    // user ID item, and to the password item only if that first write succeeds. A
                    // failed write does not stop the disconnect that follows.
                    List<byte> writeBuffer = new List<byte> { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                    if (WriteHoldingRegister(communicationManager.GetID("Collate.UserID"), writeBuffer))
                        WriteHoldingRegister(communicationManager.GetID("Collate.Password"), writeBuffer);
                }

                if (IsEthernetConnection)
                    result = (Result)mModbusTcpLib?.DisconnectModbusTcp();
                else
                    result = (Result)mModbusRtuLib?.DisconnectModbusRtu();

                return result.Equals(Result.OK);
            }
            catch (Exception) { }
            finally
            {
                // Runs on success, failure and exception alike, so Connect is needed again before
                // any further call.
                mModbusRtuLib = null;
                mModbusTcpLib = null;
            }
            return false;
        }

        /// <summary>
        /// Reads length bytes starting at the item's start address and ignores its end address. The
        /// out list is set to an empty list first, so it is assigned even when the lookup or the
        /// read throws. After a read it holds the whole byte array whatever the result code.
        /// </summary>
        public bool ReadHoldingRegister(string id, int length, out List<byte> buffer)
        {
            Result result = Result.OK;
            buffer = new List<byte>();

            try
            {
                Item item = Framework.Instance.CommunicationManager.AddressDefinition.GetItem(id);

                byte slaveAddr = Const.VenusZeroAddress;
                byte dataType = DataType.HOLD_REGISTER;
                int startAddr = item.StartAddress;
                // Uses two bytes per register, e.g. length 10 reads 5 registers. An odd length
                // rounds down, e.g. 7 reads 3 registers into a 7-byte array.
                int regCount = length / 2;
                byte[] regData = new byte[length];
                buffer = new List<byte>(length);

                if (IsEthernetConnection)
                {
                    result = (Result)mModbusTcpLib.ReadModbusTcp(slaveAddr, dataType, startAddr, regCount, ref regData);
                    buffer = new List<byte>(regData);
                }
                else
                {
                    result = (Result)mModbusRtuLib.ReadModbusRtu(dataType, startAddr, regCount, ref regData, slaveAddr);
                    buffer = new List<byte>(regData);
                }

                return result.Equals(Result.OK);
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Reads the item's full register range. If the lookup yields no item, the dereference
        /// throws, the exception is caught, and false is returned with an empty list.
        /// </summary>
        public bool ReadHoldingRegister(string id, out List<byte> buffer)
        {
            Result result = Result.OK;
            buffer = new List<byte>();

            try
            {
                Item item = Framework.Instance.CommunicationManager.AddressDefinition.GetItem(id);

                byte slaveAddr = Const.VenusZeroAddress;
                byte dataType = DataType.HOLD_REGISTER;
                int startAddr = item.StartAddress;
                // The range is inclusive: StartAddress 100 and EndAddress 104 give 5 registers and
                // a 10-byte array.
                int regCount = item.EndAddress - item.StartAddress + 1;
                byte[] regData = new byte[regCount * 2];
                buffer = new List<byte>(regCount * 2);

                if (IsEthernetConnection)
                {
                    result = (Result)mModbusTcpLib.ReadModbusTcp(slaveAddr, dataType, startAddr, regCount, ref regData);
                    buffer = new List<byte>(regData);
                }
                else
                {
                    result = (Result)mModbusRtuLib.ReadModbusRtu(dataType, startAddr, regCount, ref regData, slaveAddr);
                    buffer = new List<byte>(regData);
                }

                return result.Equals(Result.OK);
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Writes the item's inclusive register range from buffer, returning true only for
        /// Result.OK and false on any exception.
        /// </summary>
        public bool WriteHoldingRegister(string id, List<byte> buffer)
        {
            Result result = Result.OK;

            try
            {
                Item item = Framework.Instance.CommunicationManager.AddressDefinition.GetItem(id);

                if (item != null)
                {
                    byte slaveAddr = Const.VenusZeroAddress;
                    byte dataType = DataType.HOLD_REGISTER;
                    int startAddr = item.StartAddress;
                    int regCount = item.EndAddress - item.StartAddress + 1;
                    byte[] responseBuffer = new byte[regCount * 2];

                    // Pads the caller's own list in place with zeros up to two bytes per register,
                    // e.g. 3 registers and 4 bytes gets 2 zeros appended. A longer list is sent as
                    // it is.
                    while (buffer.Count < regCount * 2)
                    {
                        buffer.Add(0x00);
                    }

                    if (IsEthernetConnection)
                    {
                        result = (Result)mModbusTcpLib.WriteModbusTcp(slaveAddr, dataType, startAddr, regCount, buffer.ToArray(), ref responseBuffer);
                    }
                    else
                    {
                        result = (Result)mModbusRtuLib.WriteModbusRtu(dataType, startAddr, regCount, buffer.ToArray(), ref responseBuffer, slaveAddr);
                    }
                }

                return result.Equals(Result.OK);
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Decides every TCP-versus-serial branch in this class and is recomputed from
        /// ConnectionMethod on each access.
        /// </summary>
        public bool IsEthernetConnection
        {
            get
            {
                return ConnectionMethod.Equals(ConnectionMethodEther);
            }

        }

        /// <summary>
        /// Sends the text as ASCII followed by a carriage return, with no Modbus framing, over the
        /// TCP client's stream or the serial client. Returns false and keeps the exception message
        /// for the log if anything throws.
        /// </summary>
        public bool Request(string request)
        {
            bool isSuccess = true;
            string error = null;
            List<byte> bufferList = new List<byte>(Encoding.ASCII.GetBytes(request));

            try
            {
                bufferList.Add(Convert.ToByte('\r'));
                byte[] buffer = bufferList.ToArray();

                if (IsEthernetConnection)
                {
                    NetworkStream stream = mModbusTcpLib.ClientInstance.GetStream();
                    stream.WriteTimeout = Timeout;
                    stream.Write(buffer, 0, buffer.Length);
                }
                else
                {
                    // Discarding both serial buffers first keeps bytes left over from an earlier
                    // exchange out of the reply that Response reads next.
                    mModbusRtuLib.ClientInstance.DiscardInBuffer();
                    mModbusRtuLib.ClientInstance.DiscardOutBuffer();
                    mModbusRtuLib.ClientInstance.Write(buffer, 0, buffer.Length);
                }
            }
            catch (Exception e) { error = e.Message; isSuccess = false; }
            finally
            {
                // Logged in the finally block so that both outcomes are recorded. The first
                // argument is true here and false in Response, and the logged bytes include the
                // appended CR.
                Framework.Instance.LogManager.ComLog(true, isSuccess, ComType.FirmUpdate, bufferList.ToArray(), error);
            }
            return isSuccess;
        }

        /// <summary>
        /// Reads one reply into a 1024-byte buffer. For TCP, a single Receive call returns whatever
        /// bytes have arrived; for serial, ReadSerial collects bytes until a pause. Only the
        /// received bytes are logged, but the returned text is decoded from the whole buffer with
        /// everything from the last CR onward removed.
        /// </summary>
        public bool Response(out string response)
        {
            bool isSuccess = false;
            string error = null;
            response = String.Empty;
            byte[] readBuffer = new byte[1024];
            int readCount = 0;

            if (IsEthernetConnection)
            {
                try
                {
                    readCount = mModbusTcpLib.ClientInstance.Client.Receive(readBuffer);
                    response = Encoding.ASCII.GetString(readBuffer, 0, readCount);
                    isSuccess = true;
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
            }
            else
            {
                try
                {
                    isSuccess = ReadSerial(ref readBuffer, ref readCount);
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
            }

            Framework.Instance.LogManager.ComLog(false, isSuccess, ComType.FirmUpdate, readBuffer.Take(readCount).ToArray(), error);
            // Replaces the text decoded above. E.g. receiving "ACK\r" leaves zeros after index 3,
            // the last CR is at index 3, and the result is "ACK". With no CR at all, all 1024
            // bytes, trailing zeros included, are decoded.
            response = Encoding.ASCII.GetString(RemoveCrAnd0x00(readBuffer));
            return isSuccess;
        }

        /// <summary>
        /// Sends a command and succeeds only when the reply text equals "ACK", or "SUC" for the
        /// command "END". A failed send or receive also returns false.
        /// </summary>
        public bool WriteCommand(string command)
        {
            string targetResponse = "ACK";
            if (command == "END")
                targetResponse = "SUC";
            if (Request(command))
            {
                string response = String.Empty;
                if (Response(out response))
                {
                    if (response != targetResponse)
                        return false;
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Returns the bytes before the last 0x0D, or the same array unchanged when there is none.
        /// Zeros are dropped only when they follow that CR.
        /// </summary>
        private byte[] RemoveCrAnd0x00(byte[] src)
        {
            byte[] src2;
            src2 = src;
            int crIndex = Array.LastIndexOf(src, (byte)0x0D);
            if (crIndex != -1)
            {
                src2 = src.Take(crIndex).ToArray();
            }
            return src2;
        }

        /// <summary>
        /// Reads single bytes until a read times out after more than 3 bytes have arrived, and
        /// treats that pause as the end of the reply. count keeps its value across timeouts, so
        /// bytes from separate bursts add up. A reply longer than the buffer overflows the index,
        /// and that exception is not caught here.
        /// </summary>
        private bool ReadSerial(ref byte[] buffer, ref int count)
        {
            bool isSuccess = false;

            var retryCount = 0;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            count = 0;

            // read timeout の設定（いったん10msにしておく）
            mModbusRtuLib.ClientInstance.ReadTimeout = 10;

            while (true)
            {
                try
                {
                    buffer[count] = (byte)(mModbusRtuLib.ClientInstance.ReadByte());

                    count++;
                }
                catch (TimeoutException)
                {
                    // Four or more bytes followed by a 10 ms silence count as a complete reply.
                    if (count > 3)
                    {
                        isSuccess = true;
                        break;
                    }
                    else
                    {
                        // Each waiting pass sleeps 100 ms, so after the first sleep nearly every
                        // timeout finds over 100 ms elapsed and adds a retry. Once six increments
                        // leave retryCount at 6, the next such check throws RetryOutException,
                        // about 0.9 s after starting with fewer than 4 bytes.
                        if (sw.ElapsedMilliseconds > 100)
                        {
                            sw.Stop();
                            if (retryCount > 5)
                            {
                                throw new RetryOutException();
                            }
                            else
                            {
                                retryCount++;
                            }
                            sw.Reset();
                            sw.Start();
                        }
                        Thread.Sleep(100);
                    }
                }
            };

            return isSuccess;
        }
        #endregion
    }
}
