/*
 * Acts as a Modbus TCP client over one TcpClient. ConnectModbusTcp opens the socket and
 * DisconnectModbusTcp closes it. ReadModbusTcp and WriteModbusTcp each build one request frame,
 * send it, and wait for the reply that carries the same transaction ID. A State value guarded by
 * _stateLock lets only one exchange run at a time, and reads or writes return Not_Connect until a
 * connect succeeds. SettingModbusTcp changes the timeout and retry count, which GetResponseAdu
 * copies at the start of each exchange; every public call returns an int that is a Result value
 * or, for socket failures, the socket error code.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Welbetor.VZeroSettings;
using Welbetor.VZeroSettings.Commons;
using static Welbetor.VZeroSettings.Commons.Const;
using Welbetor.VZeroSettings.Managers.LogManager;

namespace Welbetor.VZeroSettings.Managers.CommunicationManager.Modbus.ModbusTCP
{
    public class ModbusTcpLibClass
    {
        #region Enum

        /// <summary>
        /// Exchange state held in _instanceState under _stateLock: WaitingConnection before Connect
        /// and after Disconnect, WaitingSendCommand when connected and idle, WaitingResponse while
        /// one request is in flight; Connect, read and write all treat WaitingResponse and TimeOut
        /// alike as busy.
        /// </summary>
        enum State
        {
            WaitingConnection,
            WaitingSendCommand,
            WaitingResponse,
            TimeOut,
        }

        #endregion

        #region DLL Member

        #region Const

        private const int TCP_PORT_DEFAULT = 502;
        private const int UDP_PORT_DEFAULT = 2002;
        private const int RETRY_COUNT_DEFAULT = 5;
        private const int TIMEOUT_DEFAULT = 500; //[ms]
        private const int TIMER_RESOLUTION = 1; //[ms]幅
        /// <summary>
        /// 268435456 is 0x10000000; the read and write paths add it to a socket error code when the
        /// failing exchange had already resent the request, so error code 10054 raised after a
        /// resend is returned as 268445510.
        /// </summary>
        private const int SOCKET_ERROR_IN_RETRY_OFFSET = 268435456;  //リトライした後の通信エラー発生時は、通信エラーコードに10000000が自動付加される
        private const string IS_RETRY_DATA_NAME = "IsRetry";
        private const string LOGGER_NAME = "ModbusTCPLog";
        /// <summary>
        /// Reply wait per send in milliseconds, also used as the stream write timeout;
        /// SettingModbusTcp stores Timeout.Infinite here when given 0, which turns off resending.
        /// </summary>
        private long _timeout = TIMEOUT_DEFAULT;
        /// <summary>
        /// Number of resends after the first send before GetResponseAdu gives up with
        /// RetryOutException; with the default 5 a request can go out up to 6 times.
        /// </summary>
        private int _retryCount = RETRY_COUNT_DEFAULT;

        #endregion

        #region Variable

        /// <summary>
        /// The single connection shared by all exchanges; ConnectModbusTcp creates it,
        /// DisconnectModbusTcp sets it to null, and GetResponseAdu checks it for null after each
        /// receive completes.
        /// </summary>
        private TcpClient _tcpClientInstance;
        /// <summary>
        /// The receive a request left posted when it gave up; the next request takes it over, so
        /// the bytes it catches are not lost. Its buffer is its AsyncState.
        /// </summary>
        private IAsyncResult _pendingReceive;
        /// <summary>
        /// The MBAP header fields in host order, which ModbusTcpAdu fills from the big-endian bytes
        /// 0 to 6 of a received frame.
        /// </summary>
        internal struct MBAPHeader
        {
            public ushort TransactionIdentifier;
            public ushort ProtocolIdentifier;
            public ushort Length;
            public byte UnitIdentifier;
        }

        /// <summary>
        /// One received Modbus TCP frame, split into its MBAP header and the PDU after it; RawData
        /// keeps the whole received buffer for the communication log.
        /// </summary>
        internal class ModbusTcpAdu
        {
            private MBAPHeader _header;
            private byte[] _pdu;

            public byte[] RawData { get; set; }

            /// <summary>
            /// Throws ArgumentException when source is shorter than the header. A frame that is
            /// exactly header-sized leaves _pdu null, which the read and write paths report as
            /// System_Error. Every byte past the header goes into the PDU.
            /// </summary>
            public ModbusTcpAdu(byte[] source)
            {
                if (FrameFormat.MBAPHeader.SIZE > source.Length)
                {
                    throw new ArgumentException("too short source.");
                }

                // Each field is big-endian on the wire, high byte first: bytes 0x00 0x2A give
                // transaction ID 42.
                _header.TransactionIdentifier = ModbusTcpLibClass.Convert2BytesToUshort(source[0], source[1]);
                _header.ProtocolIdentifier = ModbusTcpLibClass.Convert2BytesToUshort(source[2], source[3]);
                _header.Length = ModbusTcpLibClass.Convert2BytesToUshort(source[4], source[5]);
                _header.UnitIdentifier = source[6];

                if (FrameFormat.MBAPHeader.SIZE < source.Length)
                {
                    int inLength = source.Length - FrameFormat.MBAPHeader.SIZE;
                    _pdu = new byte[inLength];

                    Array.Copy(source, FrameFormat.MBAPHeader.SIZE, _pdu, 0, inLength);
                }

                RawData = source;
            }

            /// <summary>
            /// Picks the payload out of the PDU according to its function code, or returns null
            /// when the PDU is too short to hold one. An unrecognized function code throws
            /// ArgumentException, which the callers report as Argument_Error. It reads _pdu[0]
            /// directly, so callers check Pdu for null first.
            /// </summary>
            public byte[] GetData()
            {
                byte inFunctionCode = _pdu[0];
                byte[] outData = null;
                // A function code above MB_FUNC_ERR marks an exception response; the single byte
                // after it, the exception code, is what gets returned.
                if (Modbus.ModbusCommon.Const.MB_FUNC_ERR < inFunctionCode)
                {
                    if (1 < _pdu.Length)
                    {
                        outData = new byte[1];
                        outData[0] = _pdu[1];
                    }
                }
                else if (inFunctionCode == Modbus.ModbusCommon.Const.MB_FUNC_READ_COILS ||
                         inFunctionCode == Modbus.ModbusCommon.Const.MB_FUNC_READ_DISCRETE_INPUTS ||
                         inFunctionCode == Modbus.ModbusCommon.Const.MB_FUNC_READ_HOLDING_REGISTERS ||
                         inFunctionCode == Modbus.ModbusCommon.Const.MB_FUNC_READ_INPUT_REGISTERS)
                {
                    // Read responses carry a byte count after the function code, so both bytes are
                    // skipped: a PDU of function code, byte count 4, then 00 0A 00 0B yields those
                    // four data bytes.
                    if (2 < _pdu.Length)
                    {
                        outData = new byte[_pdu.Length - 2];
                        Array.Copy(_pdu, 2, outData, 0, outData.Length);
                    }
                }
                else if (inFunctionCode == Modbus.ModbusCommon.Const.MB_FUNC_WRITE_MULTIPLE_COILS ||
                         inFunctionCode == Modbus.ModbusCommon.Const.MB_FUNC_WRITE_MULTIPLE_REGISTERS)
                {
                    // Write-multiple responses echo the start address and quantity after the
                    // function code, so everything past the function code is returned, normally
                    // four bytes.
                    if (1 < _pdu.Length)
                    {
                        outData = new byte[_pdu.Length - 1];
                        Array.Copy(_pdu, 1, outData, 0, outData.Length);
                    }
                }
                else if (inFunctionCode == Modbus.ModbusCommon.Const.MB_FUNC_REPORT_SLAVE_ID)
                {
                    // For the slave ID report, everything after the function code is returned,
                    // including the byte count.
                    if (1 < _pdu.Length)
                    {
                        outData = new byte[_pdu.Length - 1];
                        Array.Copy(_pdu, 1, outData, 0, outData.Length);
                    }
                }
                else
                {
                    throw new ArgumentException("Irrigal function code received.");
                }

                return outData;
            }

            /// <summary>
            /// Header is a struct, so this returns a copy and callers cannot change the stored
            /// fields through it.
            /// </summary>
            public MBAPHeader Header
            {
                get { return _header; }
            }

            public byte[] Pdu
            {
                get { return _pdu; }
            }
        }

        /// <summary>
        /// _stateLock guards _instanceState and the client setup in Connect; _settingLock guards
        /// _timeout and _retryCount so that GetResponseAdu reads a matching pair.
        /// </summary>
        private readonly object _stateLock = new object();
        private readonly object _settingLock = new object();

        private State _instanceState;
        private IPAddress _ipAddress;

        private Welbetor.VZeroSettings.Managers.LogManager.LogManager _logger;

        #endregion

        #endregion

        #region API

        /// <summary>
        /// Takes the log manager from Framework.Instance, so the framework must be initialized
        /// before this class is constructed.
        /// </summary>
        public ModbusTcpLibClass()
        {
            _logger = Framework.Instance.LogManager;
        }

        /// <summary>
        /// Returns OK on success and Double_Starup when already connected or mid-exchange. A null
        /// or unparsable address gives Argument_Error, a failed connection gives the socket error
        /// code, and anything else gives System_Error. Every outcome goes to the communication log.
        /// </summary>
        public int ConnectModbusTcp(string destIPAddress, ushort portNumber)
        {
            _logger.DebugLog("start");
            _logger.DebugLog($"destIPAddress = {destIPAddress} / portNumber = {portNumber}");

            int result = -1;
            string resultMessage = null;

            try
            {
                // IPAddress.Parse throws FormatException for text that is not an IP address, host
                // names included, and ArgumentNullException for null; both are mapped below to
                // Argument_Error.
                _ipAddress = IPAddress.Parse(destIPAddress);

                // The lock is held across the connect itself, so a concurrent read, write or
                // Disconnect waits until the connect attempt finishes.
                lock (_stateLock)
                {
                    // Reached on a second Connect while already connected and idle; the existing
                    // connection is left as it is.
                    if (_instanceState == State.WaitingSendCommand)
                    {
                        result = (int)Result.Double_Starup;
                    }
                    else if (_instanceState == State.WaitingResponse ||
                             _instanceState == State.TimeOut)
                    {
                         result = (int)Result.Double_Starup;
                    }
                    else
                    {
                        // An existing client is reconnected; otherwise the TcpClient constructor
                        // both creates and connects the socket. Either call throws SocketException
                        // on failure, before the state is changed.
                        if (_tcpClientInstance != null)
                        {
                            _tcpClientInstance.Connect(_ipAddress.ToString(), portNumber);
                        }
                        else
                        {
                            // The new client is also handed to the derived ModbusTcpEx through its
                            // ClientInstance property.
                            _tcpClientInstance = new TcpClient(_ipAddress.ToString(), portNumber);
                            (this as ModbusTcpEx).ClientInstance = _tcpClientInstance;
                        }

                        // A receive left pending by an earlier connection belongs to the old
                        // socket, so it is dropped before the first exchange on this one.
                        _pendingReceive = null;
                        _instanceState = State.WaitingSendCommand;
                        result = (int)Result.OK;
                    }
                }
            }
            catch (SocketException se)
            {
                _logger.DebugLog(se.ToString() + ":" + se.Message);
                // Socket failures return the raw socket error code instead of a Result value.
                result = se.ErrorCode;
                resultMessage = se.Message;
            }
            catch (FormatException fe)
            {
                _logger.DebugLog(fe.ToString() + ":" + fe.Message);
                result = (int)Result.Argument_Error;
                resultMessage = fe.Message;
            }
            catch (ArgumentNullException ae)
            {
                _logger.DebugLog(ae.ToString() + ":" + ae.Message);
                result = (int)Result.Argument_Error;
                resultMessage = ae.Message;
            }
            catch (Exception e)
            {
                _logger.DebugLog(e.ToString() + ":" + e.Message);
                result = (int)Result.System_Error;
                resultMessage = e.Message;
            }
            finally
            {
                // Runs on every path, failures included, and logs the connect attempt with its
                // success flag and any exception message.
                Welbetor.VZeroSettings.Framework.Instance.LogManager.ComLog(true, (result == (int)Result.OK), ComType.ModbusTCP, null, "Connect " + resultMessage);
            }

            _logger.DebugLog("result = " + result.ToString());
            return result;
        }

        /// <summary>
        /// Returns Not_Connect when no connection is open. Otherwise it moves to WaitingConnection
        /// and closes the client even while an exchange is in flight; GetResponseAdu then meets a
        /// null client or an exception.
        /// </summary>
        public int DisconnectModbusTcp()
        {
            _logger.DebugLog("start");

            int result = 255;

            lock (_stateLock)
            {
                // 接続していない場合はキャンセル
                if (_instanceState == State.WaitingConnection)
                {
                    result = (int)Result.Not_Connect;
                }
                else
                {
                    //状態はリセット
                    _instanceState = State.WaitingConnection;

                    //TCPクライアントを消す
                    if (_tcpClientInstance != null)
                    {
                        // Closed, disposed and set to null, so that a later Connect builds a fresh
                        // TcpClient instead of reusing the closed one.
                        _tcpClientInstance.Close();
                        _tcpClientInstance.Dispose();
                        _tcpClientInstance = null;
                    }

                    result = (int)Result.OK;
                }
            }

            Welbetor.VZeroSettings.Framework.Instance.LogManager.ComLog(true, (result == (int)Result.OK), ComType.ModbusTCP, null, "Disonnect ");

            _logger.DebugLog("result =" + result.ToString());
            return result;
        }

        /// <summary>
        /// Logs the arguments, delegates to ReadProcModbusTcp and logs the returned buffer;
        /// refReadBuffer is assigned only when a reply with a PDU arrived.
        /// </summary>
        public int ReadModbusTcp(byte slaveId, byte dataType, int startAddress, int dataLength, ref byte[] refReadBuffer)
        {
            _logger.DebugLog("start");
            _logger.DebugLog($"dataType = {dataType} / startAddress = {startAddress} / dataLength = {dataLength} /slaveId = {slaveId}");

            int result = ReadProcModbusTcp(dataType, startAddress, dataLength, ref refReadBuffer, slaveId);

            // A null buffer is logged as an empty one, because BitConverter.ToString would throw
            // on null.
            _logger.DebugLog("readBuffer = " + BitConverter.ToString(refReadBuffer ?? new byte[0]));
            _logger.DebugLog("result = " + result.ToString());
            return result;
        }

        /// <summary>
        /// Same flow as ReadModbusTcp for writes; refResponseBuffer receives the reply payload,
        /// normally the echoed address and quantity.
        /// </summary>
        public int WriteModbusTcp(byte slaveId, byte dataType, int startAddress, int dataLength, byte[] writeBuffer, ref byte[] refResponseBuffer)
        {
            _logger.DebugLog("start");
            _logger.DebugLog($"dataType = {dataType} / startAddress = {startAddress} / dataLength = {dataLength} / slaveId = {slaveId}");
            _logger.DebugLog("writeBuffer = " + BitConverter.ToString(writeBuffer ?? new byte[0]));

            int result = WriteProcModbusTcp(dataType, startAddress, dataLength, writeBuffer, ref refResponseBuffer, slaveId);

            _logger.DebugLog("responseBuffer = " + BitConverter.ToString(refResponseBuffer ?? new byte[0]));
            _logger.DebugLog("result = " + result.ToString());
            return result;
        }

        /// <summary>
        /// Negative values are rejected with Argument_Error and change nothing. A timeout of 0 is
        /// stored as Timeout.Infinite, so GetResponseAdu then waits for the reply with no limit and
        /// never resends. New values apply from the next exchange, since GetResponseAdu copies them
        /// when it starts.
        /// </summary>
        public int SettingModbusTcp(int retryCount, long timeOut)
        {
            _logger.DebugLog("start");
            _logger.DebugLog($"retryCount = {retryCount} / timeOut = {timeOut} ");

            if ((retryCount < 0) || (timeOut < 0))
            {
                _logger.DebugLog("result = " + Result.Argument_Error.ToString());
                return (int)Result.Argument_Error;
            }

            lock (_settingLock)
            {
                _retryCount = retryCount;
                _timeout = timeOut;

                // Timeout.Infinite is -1, which also works as the no-limit WriteTimeout when
                // GetResponseAdu assigns it to the stream.
                if (_timeout == 0)
                {
                    _timeout = Timeout.Infinite;
                }
            }

            _logger.DebugLog("result = " + Result.OK.ToString());
            return (int)Result.OK;
        }

        #endregion Endregion API

        #region [Function Definition]

        /// <summary>
        /// Validates the arguments, then claims the connection by moving from WaitingSendCommand to
        /// WaitingResponse. It runs one request and response through GetResponseAdu and maps the
        /// outcome, or any exception, to a result code. Argument failures return before the state
        /// changes and before anything is logged.
        /// </summary>
        private int ReadProcModbusTcp(byte dataType, int startAddress, int dataLength, ref byte[] refReadBuffer, byte slaveId)
        {
            byte[] requestCommand = null;
            ModbusTcpAdu responseAdu = null;
            int result = (int)Result.System_Error;
            string resultMessage = null;

            // Only the four readable tables are accepted; ConvertFromDataTypeToFunctionCode maps
            // each one to its read function code.
            if ((dataType != (byte)Modbus.ModbusCommon.DataType.InputRegisters) &&
                (dataType != (byte)Modbus.ModbusCommon.DataType.HoldingRegisters) &&
                (dataType != (byte)Modbus.ModbusCommon.DataType.InputStatus) &&
                (dataType != (byte)Modbus.ModbusCommon.DataType.Coils))
            {
                return (int)Result.Argument_Error;
            }

            // The address must fit the 16-bit Modbus address field, 0 to 65535.
            if ((startAddress < 0) || (0xFFFF < startAddress))
            {
                return (int)Result.Argument_Error;
            }

            // A zero or negative count is rejected.
            if (dataLength <= 0)
            {
                return (int)Result.Argument_Error;
            }

            // The check and the set happen under one lock, so of two concurrent calls one gets
            // WaitingResponse and the other gets In_Use.
            lock (_stateLock)
            {
                if (_instanceState == State.WaitingConnection)
                {
                    return (int)Result.Not_Connect;
                }

                if (_instanceState == State.WaitingResponse ||
                    _instanceState == State.TimeOut)
                {
                    return (int)Result.In_Use;
                }

                _instanceState = State.WaitingResponse;
            }

            try
            {
                // Random.Next excludes its upper bound, so IDs range from 1 to 65534; the reply is
                // matched on this ID.
                ushort transactionId = (ushort)(new Random()).Next(1, 65535);

                //Request送信

                requestCommand = MakeReadRequest(dataType, transactionId, (ushort)startAddress, (ushort)dataLength, slaveId);

                // Blocks until a reply with this ID arrives, the retries run out, or an exception
                // ends the exchange.
                responseAdu = GetResponseAdu(transactionId, requestCommand);

                if (responseAdu != null)
                {
                    // A reply that is only a header has no PDU and counts as System_Error.
                    if (responseAdu.Pdu != null)
                    {
                        //得られたデータをコピー
                        refReadBuffer = responseAdu.GetData();

                        //ハンドリング.
                        if (IsExceptionPdu(responseAdu.Pdu) == true)
                        {
                            // GetData has already copied the exception code into refReadBuffer, so
                            // the caller receives it along with Response_Exception_Error.
                            result = (int)Result.Response_Exception_Error;
                        }
                        else
                        {
                            result = (int)Result.OK;
                        }
                    }
                    else
                    {
                        result = (int)Result.System_Error;
                    }
                }
                else
                {
                    result = (int)Result.System_Error;
                }

                return result;
            }
            catch (SocketException se)
            {
                // GetResponseAdu tags each SocketException it rethrows with the IsRetry flag; the
                // offset is added only when that flag is true.
                result = se.ErrorCode;
                resultMessage = se.Message;
                _logger.DebugLog(se.ToString() + ":" + se.Message);

                //SocketExceptionをキャッチしたときにリトライしていたかどうかで、エラーコードを分ける
                if (se.Data[IS_RETRY_DATA_NAME] != null && (bool)se.Data[IS_RETRY_DATA_NAME] == true)
                {
                    // For example, a reset connection seen after one resend returns the reset code
                    // plus 0x10000000 instead of the bare code.
                    result = result + SOCKET_ERROR_IN_RETRY_OFFSET;
                }

                return result;
            }
            catch (ArgumentException ae)
            {
                // Also catches ArgumentException thrown while building the request or parsing the
                // reply, such as an unknown function code in GetData.
                result = (int)Result.Argument_Error;
                resultMessage = ae.Message;
                _logger.DebugLog(ae.ToString() + ":" + resultMessage);
                return result;
            }
            catch (RetryOutException roe)
            {
                // Raised when the reply wait expired after every configured resend; the pending
                // receive stays posted for the next exchange.
                result = (int)Result.Retry_Out;
                resultMessage = roe.Message;
                _logger.DebugLog(roe.ToString() + ":" + resultMessage);
                return result;
            }
            catch (InvalidOperationException ioe)
            {
                // Covers GetStream on an unconnected client and, because InvalidOperationException
                // is its base class, any ObjectDisposedException.
                result = (int)Result.Not_Connect;
                resultMessage = ioe.Message;
                 _logger.DebugLog(ioe.ToString() + ":" + resultMessage);
                return result;
            }
            catch (Exception e)
            {
                // Anything else, such as an IOException from a failed stream write, becomes
                // System_Error.
                result = (int)Result.System_Error;
                resultMessage = e.Message;
                _logger.DebugLog(e.ToString() + ":" + resultMessage);
                return result;
            }
            finally
            {
                // 何が起きても受信処理中状態を解除し、次のコマンド送信を受け入れ状態へ戻す.
                lock (_stateLock)
                {
                    // Only WaitingResponse is undone. If Disconnect ran meanwhile, its
                    // WaitingConnection must stay, or a later read would find the instance
                    // apparently connected.
                    if (_instanceState == State.WaitingResponse)
                    {
                        _instanceState = State.WaitingSendCommand;
                    }
                }

                // The request and the reply are logged separately, each only if it was built or
                // received, and both carry the final result.
                if (requestCommand != null)
                {
                    Framework.Instance.LogManager.ComLog(true, (result == (int)Result.OK), ComType.ModbusTCP, requestCommand, resultMessage);
                }

                if (responseAdu != null)
                {
                    Framework.Instance.LogManager.ComLog(false, (result == (int)Result.OK), ComType.ModbusTCP, responseAdu.RawData, resultMessage);
                }
            }
        }
        /// <summary>
        /// Same flow as ReadProcModbusTcp for the two writable tables. The quantity is
        /// range-checked here and again in MakeWriteRequest, which also checks the size of
        /// writeBuffer against it.
        /// </summary>
        private int WriteProcModbusTcp(byte dataType, int startAddress, int dataLength, byte[] writeBuffer, ref byte[] refResponseBuffer, byte slaveId)
        {
            byte[] requestCommand = null;
            ModbusTcpAdu responseAdu = null;
            int result = (int)Result.System_Error;
            string resultMessage = null;

            // Input registers and discrete inputs are read-only in Modbus, so only holding
            // registers and coils pass.
            if ((dataType != (byte)Modbus.ModbusCommon.DataType.HoldingRegisters) &&
                (dataType != (byte)Modbus.ModbusCommon.DataType.Coils))
            {
                return (int)Result.Argument_Error;
            }

            if ((startAddress < 0) || (0xFFFF < startAddress))
            {
                return (int)Result.Argument_Error;
            }

            switch (dataType)
            {
                case (byte)Modbus.ModbusCommon.DataType.HoldingRegisters :
                    // The allowed counts come from FrameFormat's write-multiple limits; an
                    // out-of-range count returns before the connection is claimed.
                    if ((FrameFormat.Request.WriteMultipleRegisters.QUANTITY_OF_REGISTERS_MIN_VALUE > dataLength) || (FrameFormat.Request.WriteMultipleRegisters.QUANTITY_OF_REGISTERS_MAX_VALUE < dataLength))
                    {
                        return (int)Result.Argument_Error;
                    }
                    break;
                case (byte)Modbus.ModbusCommon.DataType.Coils:
                    if ((FrameFormat.Request.WriteMultipleCoils.QUANTITY_OF_OUTPUTS_MIN_VALUE > dataLength) || (FrameFormat.Request.WriteMultipleCoils.QUANTITY_OF_OUTPUTS_MAX_VALUE < dataLength))
                    {
                        return (int)Result.Argument_Error;
                    }
                    break;
                default :
                    return (int)Result.Argument_Error;
            }

            lock (_stateLock)
            {
                if (_instanceState == State.WaitingConnection)
                {
                    return (int)Result.Not_Connect;
                }

                if (_instanceState == State.WaitingResponse ||
                    _instanceState == State.TimeOut)
                {
                    return (int)Result.In_Use;
                }

                _instanceState = State.WaitingResponse;
            }

            try
            {
                ushort transactionId = (ushort)(new Random()).Next(1, 65535);

                //Request送信
                requestCommand = MakeWriteRequest(dataType, transactionId, (ushort)startAddress, (ushort)dataLength, writeBuffer, slaveId);

                responseAdu = GetResponseAdu(transactionId, requestCommand);

                result = (int)Result.System_Error;

                if (responseAdu != null)
                {
                    if (responseAdu.Pdu != null)
                    {
                        // For a normal reply this is the echoed start address and quantity; for an
                        // exception reply it is the exception code.
                        refResponseBuffer = responseAdu.GetData();

                        if (IsExceptionPdu(responseAdu.Pdu) == true)
                        {
                            result = (int)Result.Response_Exception_Error;
                        }
                        else
                        {
                            result = (int)Result.OK;
                        }
                    }
                    else
                    {
                        result = (int)Result.System_Error;
                    }
                }
                else
                {
                    result = (int)Result.System_Error;
                }

                return result;
            }
            catch (SocketException se)
            {
                result = se.ErrorCode;
                resultMessage = se.Message;
                _logger.DebugLog(se.ToString() + ":" + se.Message);

                //SocketExceptionをキャッチしたときにリトライしていたかどうかで、エラーコードを分ける
                if (se.Data[IS_RETRY_DATA_NAME] != null && (bool)se.Data[IS_RETRY_DATA_NAME] == true)
                {
                    result = result + SOCKET_ERROR_IN_RETRY_OFFSET;
                }

                return result;
            }
            catch (ArgumentException ae)
            {
                result = (int)Result.Argument_Error;
                resultMessage = ae.Message;
                _logger.DebugLog(ae.ToString() + ":" + resultMessage);
                return result;
            }
            catch (RetryOutException roe)
            {
                result = (int)Result.Retry_Out;
                resultMessage = roe.Message;
                _logger.DebugLog(roe.ToString() + ":" + resultMessage);
                return result;
            }
            catch (InvalidOperationException ioe)
            {
                result = (int)Result.Not_Connect;
                resultMessage = ioe.Message;
                _logger.DebugLog(ioe.ToString() + ":" + resultMessage);
                return result;
            }
            catch (Exception e)
            {
                result = (int)Result.System_Error;
                resultMessage = e.Message;
                _logger.DebugLog(e.ToString() + ":" + resultMessage);
                return result;
            }
            finally
            {
                // 何が起きても送受信処理中状態を解除し、次のコマンド送信を受け入れ状態へ戻す.
                lock (_stateLock)
                {
                    // Same rule as the read path: a Disconnect made during the exchange is not
                    // overwritten.
                    if (_instanceState == State.WaitingResponse)
                    {
                        _instanceState = State.WaitingSendCommand;
                    }
                }
                if (requestCommand != null)
                {
                    Framework.Instance.LogManager.ComLog(true, (result == (int)Result.OK), ComType.ModbusTCP, requestCommand, resultMessage);
                }
                if (responseAdu != null)
                {
                    Framework.Instance.LogManager.ComLog(false, (result == (int)Result.OK), ComType.ModbusTCP, responseAdu.RawData, resultMessage);
                }
            }
        }
        #endregion

        #region [Function Definition (private)]

        /// <summary>
        /// Joins two big-endian bytes: hi 0x01 and lo 0x02 give 0x0102, which is 258.
        /// </summary>
        private static ushort Convert2BytesToUshort(byte hi, byte lo)
        {
            return (ushort)(hi << 8 | lo);
        }

        // Modbusリードリクエストフレーム生成
        private static byte[] MakeReadRequest(byte dataType, ushort transactionId, ushort startAddress, ushort dataLength, byte slaveId)
        {
            // The frame is the 7-byte MBAP header (transaction ID, protocol ID, length, unit ID)
            // followed by function code, start address and quantity, 12 bytes in all. Each
            // two-byte field is written as index 1 then index 0 of BitConverter.GetBytes, which is
            // high byte first on a little-endian host; start address 0x0010 goes out as 00 10.
            byte[] request = new byte[12];
            int index = 0;

            // transaction identifier
            request[index++] = BitConverter.GetBytes(transactionId)[1];
            request[index++] = BitConverter.GetBytes(transactionId)[0];
            // protocol identifier
            request[index++] = BitConverter.GetBytes(FrameFormat.PROTOCOL_IDENTIFIER)[1];
            request[index++] = BitConverter.GetBytes(FrameFormat.PROTOCOL_IDENTIFIER)[0];
            // length
            request[index++] = BitConverter.GetBytes(FrameFormat.Request.READ_REQUEST_LENGTH_IN_HEADER)[1];
            request[index++] = BitConverter.GetBytes(FrameFormat.Request.READ_REQUEST_LENGTH_IN_HEADER)[0];
            // unit identifier
            request[index++] = slaveId;
            // function code
            request[index++] = ConvertFromDataTypeToFunctionCode(dataType);
            // start address
            request[index++] = BitConverter.GetBytes(startAddress)[1];
            request[index++] = BitConverter.GetBytes(startAddress)[0];
            // length
            request[index++] = BitConverter.GetBytes(dataLength)[1];
            request[index++] = BitConverter.GetBytes(dataLength)[0];

            return request;
        }

        // Slaveリクエストフレーム生成
        private static byte[] MakeSlaveRequest(ushort transactionId, byte slaveId)
        {
            // Eight bytes: the MBAP header with length 2, which counts the unit ID and the
            // function code, then the report-slave-ID function code with no data.
            byte[] request = new byte[8];
            int index = 0;

            // transaction identifier
            request[index++] = BitConverter.GetBytes(transactionId)[1];
            request[index++] = BitConverter.GetBytes(transactionId)[0];
            // protocol identifier
            request[index++] = BitConverter.GetBytes(FrameFormat.PROTOCOL_IDENTIFIER)[1];
            request[index++] = BitConverter.GetBytes(FrameFormat.PROTOCOL_IDENTIFIER)[0];
            // length
            request[index++] = BitConverter.GetBytes((short)2)[1];
            request[index++] = BitConverter.GetBytes((short)2)[0];
            // unit identifier
            request[index++] = slaveId;
            // function code
            request[index++] = Modbus.ModbusCommon.Const.MB_FUNC_REPORT_SLAVE_ID;

            return request;
        }

        // Modbusリクエストフレーム作成
        private static byte[] MakeWriteRequest(byte dataType, ushort transactionId, ushort startAddress, ushort quantity, byte[] sendData, byte slaveId)
        {
            // 13 fixed bytes (7 of header, the function code, 2 of start address, 2 of quantity
            // and the byte count), followed by the data.
            byte[] request = new byte[13 + sendData.Length];
            int index = 0;

            // The length field counts everything after itself: unit ID, function code, address,
            // quantity and byte count make 7 bytes, plus the data.
            ushort length = (ushort)(7 + sendData.Length);

            // transaction id
            request[index++] = BitConverter.GetBytes(transactionId)[1];
            request[index++] = BitConverter.GetBytes(transactionId)[0];
            // protocol id
            request[index++] = BitConverter.GetBytes(FrameFormat.PROTOCOL_IDENTIFIER)[1];
            request[index++] = BitConverter.GetBytes(FrameFormat.PROTOCOL_IDENTIFIER)[0];
            // length
            request[index++] = BitConverter.GetBytes(length)[1];
            request[index++] = BitConverter.GetBytes(length)[0];
            // unit id
            request[index++] = slaveId;

            byte byteCount = 0x00;     // 書き込みデータのバイト数
            byte functionCode = 0x00; // ModbusTCPのファンクションコードに割り当て
            if (dataType == (byte)Modbus.ModbusCommon.DataType.Coils)
            {
                functionCode = Modbus.ModbusCommon.Const.MB_FUNC_WRITE_MULTIPLE_COILS;
                // Coils pack eight per byte, rounded up. 10 coils need 2 bytes, so sendData must
                // be 2 bytes long, the frame is 15 bytes and its length field is 9.
                byteCount = (byte)Math.Ceiling((decimal)quantity / 8m);

                if (quantity < FrameFormat.Request.WriteMultipleCoils.QUANTITY_OF_OUTPUTS_MIN_VALUE || FrameFormat.Request.WriteMultipleCoils.QUANTITY_OF_OUTPUTS_MAX_VALUE < quantity)
                {
                    //範囲外エラー
                    throw new ArgumentException("Out of range.", "Quentity of Outputs");
                }
            }
            else
            {
                functionCode = Modbus.ModbusCommon.Const.MB_FUNC_WRITE_MULTIPLE_REGISTERS;
                // Each register takes two bytes, so 3 registers need 6 bytes of sendData.
                byteCount = (byte)(2 * quantity);

                if (quantity < FrameFormat.Request.WriteMultipleRegisters.QUANTITY_OF_REGISTERS_MIN_VALUE || FrameFormat.Request.WriteMultipleRegisters.QUANTITY_OF_REGISTERS_MAX_VALUE < quantity)
                {
                    //範囲外エラー
                    throw new ArgumentException("Out of range.", "Quentity of Registers");
                }
            }

            //送信データ数エラー.書き込み数と送信データ数が合っていない
            if (byteCount != sendData.Length)
            {
                // A mismatch throws ArgumentException, which the write path reports as
                // Argument_Error before anything is sent.
                throw new ArgumentException("Data size to send is not corresponding to quantity of Coil(or Register). ");
            }

            // function code
            request[index++] = functionCode;

            // start address
            request[index++] = BitConverter.GetBytes(startAddress)[1];
            request[index++] = BitConverter.GetBytes(startAddress)[0];

            // quantity
            request[index++] = BitConverter.GetBytes(quantity)[1];
            request[index++] = BitConverter.GetBytes(quantity)[0];

            request[index++] = byteCount;

            // sendData is copied unchanged, so its bytes go on the wire in the order the caller
            // packed them.
            Array.Copy(sendData, 0, request, index, sendData.Length);

            return request;
        }

        // 指定したトランザクションIDのレスポンスが来るまで
        // RECEIVEとタイムアウト処理を呼び続ける
        private ModbusTcpAdu GetResponseAdu(ushort transactionId, byte[] requestCommand)
        {
            // Sends the request once, then gathers received bytes until they form a whole frame
            // with the expected transaction ID. While no reply arrives, each expired timeout
            // triggers a resend until retryCount resends are used up; then it throws
            // RetryOutException. Socket failures are rethrown tagged with whether any resend
            // happened. With the default 500 ms and 5 retries, the request goes out up to six
            // times over about 3 seconds.
            _logger.DebugLog(string.Format("Transaction ID: 0x{0:X} ", transactionId));

            long timeout;
            int retryCount;

            // Both settings are copied together under the lock, so a concurrent SettingModbusTcp
            // cannot pair an old timeout with a new retry count within one exchange.
            lock (_settingLock)
            {
                timeout = _timeout;
                retryCount = _retryCount;
            }
            MemoryStream responseCommand = new MemoryStream();

            NetworkStream tcpStream = null;
            int retried = 0;

            Stopwatch sw;
            byte[] recv;
            try
            {
                //切断されていたら、強制的にSocketExceptionを送出するために、ReadかWriteで例外送出
                if (_tcpClientInstance.Connected == false)
                {
                    // A dropped connection is closed and reported as ConnectionReset, so it takes
                    // the same SocketException path as other socket failures.
                    _tcpClientInstance.Close();
                    throw new SocketException((int)SocketError.ConnectionReset);
                }

                tcpStream = _tcpClientInstance.GetStream();

                // The reply timeout also limits each write, and Timeout.Infinite makes writes wait
                // with no limit.
                tcpStream.WriteTimeout = (int)timeout;

                //送信
                //SEND
                _logger.DebugLog("SEND:" + BitConverter.ToString(requestCommand));
                tcpStream.Write(requestCommand, 0, requestCommand.Length);

                // The timer starts after the first send and restarts on each resend, so the
                // timeout counts from the latest send, even while parts of a frame are arriving.
                sw = Stopwatch.StartNew();
                while (true)
                {
                    //受信する
                    //tcpStream.ReadではTimeoutの秒数で送受信エラーにするとセッションが切れるようなので、非同期受信し、
                    //一定時間（設定値）でスレッドが終了しないかぎり、listenを抜けるようにした。
                    recv = new byte[1024];

                    // Receives asynchronously and polls for completion, so a timeout here only
                    // resends and never aborts the socket read; the pending receive stays posted
                    // across resends, and after a retry-out it is kept for the next request.
                    var state = _pendingReceive ?? _tcpClientInstance.Client.BeginReceive(recv, 0, recv.Length, SocketFlags.None, null, recv);
                    // Stored before waiting, so that if the wait ends in an exception the posted
                    // receive is kept and the next exchange reads from it.
                    _pendingReceive = state;
                    // The data lands in the buffer the receive was posted with, which may date
                    // from an earlier call, so recv is rebound to it. A late reply to an abandoned
                    // request can arrive this way and is dropped below when its ID does not match.
                    recv = (byte[])state.AsyncState;
                    // Polling with a 1 ms sleep instead of blocking lets the loop resend while the
                    // receive stays posted.
                    while (state.IsCompleted == false)
                    {
                        //指定した[ms]だけ経過すると、リトライかタイムアウトする。
                        // Timeout.Infinite (a set timeout of 0) waits for the reply without resending.
                        if (timeout != Timeout.Infinite && sw.ElapsedMilliseconds > timeout)
                        {
                            sw.Stop();

                            //リトライする回数かどうか。リトライする回数でなければ、リトライアウトとする
                            if (retried >= retryCount)
                            {
                                // retried counts resends only, so with retryCount 0 the first
                                // expiry throws at once.
                                throw new RetryOutException();
                            }
                            else
                            {
                                retried++;

                                //リトライする場合は、再送
                                tcpStream.Write(requestCommand, 0, requestCommand.Length);
                                sw.Reset();
                                sw.Start();
                                _logger.DebugLog("RETRY SEND:" + BitConverter.ToString(requestCommand));
                            }
                        }

                        //thread.sleepしないとデットロックを起こす
                        Thread.Sleep(1);
                    };

                    // A Disconnect on another thread may have set the client to null during the
                    // wait; this is reported as a socket failure.
                    if (_tcpClientInstance == null)
                    {
                        //disconnectをしていないのに、tcpclientのインスタンスがなければ、そのまま通信失敗エラーにする。
                        throw new SocketException((int)SocketError.Disconnecting);
                    }

                    // Cleared before EndReceive, so a receive that has completed is never handed
                    // to a later call, even if EndReceive throws.
                    _pendingReceive = null;
                    //得られた受信バイト数
                    var readBytesNo = _tcpClientInstance.Client.EndReceive(state);

                    //切断された場合
                    if (readBytesNo == 0)
                    {
                        //発生した受信エラーを通信エラーにする
                        throw new SocketException((int)SocketError.Disconnecting);
                    }

                    // Replies can arrive in several pieces of up to 1024 bytes each; they build up
                    // here until a frame is complete.
                    responseCommand.Write(recv, 0, readBytesNo);

                    _logger.DebugLog("RECV:" + BitConverter.ToString(responseCommand.ToArray()));

                    // The header's length field counts the bytes after it, so the frame is whole
                    // once the buffer holds SIZE_FROM_HEAD_TO_LENGTH plus that length.
                    if (responseCommand.Length > FrameFormat.MBAPHeader.SIZE)
                    {
                        byte[] work = responseCommand.ToArray();
                        ushort length = Convert2BytesToUshort(work[FrameFormat.MBAPHeader.LENGTH_HI], work[FrameFormat.MBAPHeader.LENGTH_LO]);

                        // Any bytes beyond that length stay in work and end up in the PDU of the
                        // ADU.
                        if (work.Length >= FrameFormat.MBAPHeader.SIZE_FROM_HEAD_TO_LENGTH + length)
                        {
                            // エラー応答対応
                            ModbusTcpAdu adu = null;

                            adu = new ModbusTcpAdu(work);

                            // A frame with another transaction ID is discarded and the wait goes
                            // on without restarting the timer.
                            if (adu != null && adu.Header.TransactionIdentifier == transactionId)
                            {
                                return adu;
                            }
                            else
                            {
                                _logger.DebugLog("RECIEVED AN ILLEGAL ADU");
                                if (adu != null)
                                {
                                    _logger.DebugLog(string.Format("Transaction ID: 0x{0:X} ", adu.Header.TransactionIdentifier));
                                }
                                responseCommand.Close();
                                responseCommand = new MemoryStream();
                            }
                        }
                    }
                }
            }
            catch (SocketException se)
            {
                //リトライしたかどうか、についてのフラグを立たせる
                if (retried != 0)
                {
                    // The tag lets the read and write paths add SOCKET_ERROR_IN_RETRY_OFFSET;
                    // rethrowing keeps the exception type, so their SocketException catch still
                    // handles it.
                    se.Data.Add(IS_RETRY_DATA_NAME, true);
                }
                else
                {
                    se.Data.Add(IS_RETRY_DATA_NAME, false);
                }

                throw se;
            }
            finally
            {
                // The buffer stream is released on every exit path; the TcpClient and any pending
                // receive are left as they are.
                if (responseCommand != null)
                {
                    responseCommand.Close();
                }

                if (responseCommand != null)
                {
                    responseCommand.Dispose();
                }
            }
        }

        /// <summary>
        /// Treats any function code at or above MB_FUNC_ERR as an exception response; the PDU must
        /// hold at least one byte.
        /// </summary>
        private bool IsExceptionPdu(byte[] pdu)
        {
            bool isException = false;

            // function codeチェック
            if (pdu[0] >= Modbus.ModbusCommon.Const.MB_FUNC_ERR)
            {
                isException = true;
            }

            return isException;
        }

        /// <summary>
        /// Maps the four readable data types to their read function codes; any other value throws
        /// ArgumentException, which the read path reports as Argument_Error.
        /// </summary>
        private static byte ConvertFromDataTypeToFunctionCode(byte dataType)
        {
            switch (dataType)
            {
                case (byte)Modbus.ModbusCommon.DataType.InputRegisters:
                    return Modbus.ModbusCommon.Const.MB_FUNC_READ_INPUT_REGISTERS;
                case (byte)Modbus.ModbusCommon.DataType.HoldingRegisters:
                    return Modbus.ModbusCommon.Const.MB_FUNC_READ_HOLDING_REGISTERS;
                case (byte)Modbus.ModbusCommon.DataType.Coils:
                    return Modbus.ModbusCommon.Const.MB_FUNC_READ_COILS;
                case (byte)Modbus.ModbusCommon.DataType.InputStatus:
                    return Modbus.ModbusCommon.Const.MB_FUNC_READ_DISCRETE_INPUTS;
                default:
                    throw new ArgumentException("Invalid dataType");
                }
        }
        #endregion
    }
}
