/*
 * Acts as a Modbus RTU master on one serial port, turning register and coil reads and writes into
 * framed requests and replies. ConnectModbusRtu opens the port and moves the instance from
 * WaitingConnection to WaitingSendCommand; until then, reads and writes are refused with
 * Instance_Error, and DisconnectModbusRtu returns the instance to WaitingConnection. A read or
 * write checks its arguments, claims the single request slot under _stateLock, builds the request
 * with MakeReadRequest or MakeWriteRequest and a CRC from CalcCrc, and hands it to GetResponseDU.
 * GetResponseDU sends it, reads the reply byte by byte until CalcResponseSize says the frame is
 * complete, checks the CRC and wraps the bytes in ModbusRtuDu, whose GetData cuts out the payload
 * returned to the caller. SettingModbusRtu sets the retry count and timeout, which are shared
 * through _settingLock and read once per exchange.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Welbetor.VZeroSettings.Managers.LogManager;
using static Welbetor.VZeroSettings.Commons.Const;
using static Welbetor.VZeroSettings.Commons.Const.CommonConst;
using ModbusRTUResult = Welbetor.VZeroSettings.Commons.Const.CommonConst.Result;

namespace Welbetor.VZeroSettings.Managers.CommunicationManager.Modbus.ModbusRTU
{
    /// <summary>
    /// Modbus RTU master over one SerialPort. Only one request may be in flight: each read or write
    /// moves _instanceState to WaitingResponse under _stateLock and returns it to
    /// WaitingSendCommand in a finally block, unless a disconnect meanwhile left it unconnected.
    /// </summary>
    public class ModbusRtuLibClass
    {
        #region "-----定数定義-----"
        /// <summary>デフォルトのリトライ回数(回)</summary>
        private const int RETRY_COUNT_DEFAULT = 5;
        /// <summary>デフォルトのタイムアウト値(ms)</summary>
        private const int TIMEOUT_DEFAULT = 500;
        /// <summary>応答が返ってくるまでのインターバル(ms)</summary>
        private const int TIMER_RESOLUTION = 100;
        /// <summary>応答タイムアウト値(ms)</summary>
        private const int READTIMEOUT = 1000;
        /// <summary>データフレーム受信インターバル(ms)</summary>
        private const int SILENT_INTERVAL = 10;
        #endregion

        #region "-----フィールド-----"
        /// <summary>
        /// Created by the first ConnectModbusRtu that finds none; DisconnectModbusRtu closes,
        /// disposes and nulls it, so the next connect builds a fresh one.
        /// </summary>
        private SerialPort _rtuSerialPortInstance = null;
        /// <summary>
        /// How many extra timeout windows GetResponseDU waits before giving up; no request is
        /// resent, and each retry only restarts the window.
        /// </summary>
        private int _retryCount = RETRY_COUNT_DEFAULT;
        /// <summary>
        /// Length in milliseconds of one timeout window in GetResponseDU; SettingModbusRtu stores
        /// -1 when given 0.
        /// </summary>
        private long _timeout = TIMEOUT_DEFAULT;
        private State _instanceState = State.WaitingConnection;

        /// <summary>
        /// Guards _instanceState, so that the check and the change of state in each method happen
        /// as one step.
        /// </summary>
        private object _stateLock = new object();
        /// <summary>
        /// Guards the _retryCount and _timeout pair, so GetResponseDU copies a matching pair even
        /// if SettingModbusRtu runs on another thread.
        /// </summary>
        private object _settingLock = new object();
        private Welbetor.VZeroSettings.Managers.LogManager.LogManager _logger = null;
        #endregion

        #region "-----コンストラクタ-----"
        public ModbusRtuLibClass()
        {
            // The log manager is fetched once here for debug logs; ComLog calls elsewhere go
            // through Framework.Instance each time, so Framework.Instance must exist before this
            // class is constructed.
            this._logger = Framework.Instance.LogManager;
        }
        #endregion

        #region "-----public method-----"
        /// <summary>
        /// Returns OK only when the instance was in WaitingConnection and SerialPort.Open
        /// succeeded; an already connected or busy instance gets Connection_Error without the port
        /// being touched.
        /// </summary>
        public int ConnectModbusRtu(byte address, string port, int speed)
        {
            this._logger.DebugLog("start");
            this._logger.DebugLog($"speed = {speed} / port = {port}");
            // -1 is what the finally log sees when an exception other than IOException leaves the
            // try; that exception then reaches the caller.
            int result = -1;
            string errorMessage = null;
            try
            {
                lock (this._stateLock)
                {
                    // WaitingSendCommand means a port is already open; a second connect is refused
                    // instead of reopening it.
                    if (this._instanceState == State.WaitingSendCommand)
                    {
                        result = (int)ModbusRTUResult.Connection_Error;
                    }
                    else if (this._instanceState == State.WaitingResponse ||
                            this._instanceState == State.TimeOut)
                    {
                        // A request is in flight, so the port must not be reconfigured under it.
                        result = (int)ModbusRTUResult.Connection_Error;
                    }
                    else
                    {
                        // An existing instance is left closed by a failed open; it takes the new
                        // port name and baud rate before it is opened again.
                        if (this._rtuSerialPortInstance != null)
                        {
                            this._rtuSerialPortInstance.PortName = port;
                            this._rtuSerialPortInstance.BaudRate = speed;
                            this._rtuSerialPortInstance.Open();
                        }
                        else
                        {
                            // Only the stop bits are set besides name and speed; parity, data bits
                            // and the rest keep the SerialPort defaults.
                            this._rtuSerialPortInstance = new SerialPort()
                            {
                                PortName = port,
                                StopBits = StopBits.One,
                            };
                            this._rtuSerialPortInstance.BaudRate = speed;
                            this._rtuSerialPortInstance.Open();
                        }
                        (this as ModbusRTUEx).ClientInstance = this._rtuSerialPortInstance;
                        // The state moves only after Open has returned, so an Open that throws
                        // leaves the instance in WaitingConnection and a later connect can try
                        // again.
                        this._instanceState = State.WaitingSendCommand;
                        result = (int)ModbusRTUResult.OK;
                    }
                }
            }
            catch (IOException e)
            {
                this._logger.DebugLog(e.ToString() + ":" + e.Message);
                result = (int)ModbusRTUResult.COMM_Error;
                errorMessage = e.Message;
            }
            finally
            {
                // Runs on every exit, so every connect attempt is logged; errorMessage is null
                // except after an IOException.
                Framework.Instance.LogManager.ComLog(true, result == (int)ModbusRTUResult.OK, ComType.ModbusRtu, null, "Connect " + errorMessage);
            }

            this._logger.DebugLog("result = " + result);
            return result;
        }

        /// <summary>
        /// Any state other than WaitingConnection counts as connected, so a disconnect while a
        /// request is waiting still closes the port.
        /// </summary>
        public int DisconnectModbusRtu()
        {
            this._logger.DebugLog("start");
            int result = (int)ModbusRTUResult.Otherwise_Error;
            lock (this._stateLock)
            {
                if (this._instanceState == State.WaitingConnection)
                {
                    result = (int)ModbusRTUResult.Instance_Error;
                }
                else
                {
                    // The state is cleared before the port is closed, inside the same lock, so the
                    // next read or write to take the lock sees WaitingConnection.
                    this._instanceState = State.WaitingConnection;
                    if (this._rtuSerialPortInstance != null)
                    {
                        this._rtuSerialPortInstance.Close();
                        this._rtuSerialPortInstance.Dispose();
                        this._rtuSerialPortInstance = null;
                    }

                    result = (int)ModbusRTUResult.OK;
                }
            }
            Framework.Instance.LogManager.ComLog(true, result == (int)ModbusRTUResult.OK, ComType.ModbusRtu, null, "Disonnect ");
            this._logger.DebugLog("result =" + result);
            return result;
        }

        /// <summary>
        /// Values take effect from the next GetResponseDU call, which copies them once at its
        /// start; an exchange already waiting keeps the old pair.
        /// </summary>
        public int SettingModbusRtu(int retryCount, long timeOut)
        {
            this._logger.DebugLog("start");
            this._logger.DebugLog($"retryCount = {retryCount} / timeOut = {timeOut} ");
            // Negative values are rejected before the lock, leaving the previous settings in
            // place.
            if (retryCount < 0 || timeOut < 0)
            {
                this._logger.DebugLog("result = " + ModbusRTUResult.Argument_Error);
                return (int)ModbusRTUResult.Argument_Error;
            }
            lock (this._settingLock)
            {
                this._retryCount = retryCount;
                this._timeout = timeOut;
                // タイムアウトの設定値が0の場合は、タイムアウトに-1をセットする
                if (this._timeout == 0)
                {
                    // With -1, the check sw.ElapsedMilliseconds > timeout in GetResponseDU is true
                    // on every ReadByte timeout, so each READTIMEOUT wait uses one retry.
                    _timeout = -1;
                }
            }
            this._logger.DebugLog("result = " + ModbusRTUResult.OK);
            return (int)ModbusRTUResult.OK;
        }

        /// <summary>
        /// refReadBuffer is replaced only when a frame arrived. On failure the caller's array is
        /// kept, and it is logged as is (a null array as empty).
        /// </summary>
        public int ReadModbusRtu(byte dataType, int startAddress, int dataLength, ref byte[] refReadBuffer, byte slaveAddress)
        {
            this._logger.DebugLog("start");
            this._logger.DebugLog($"dataType = {dataType} / startAddress = {startAddress} / dataLength = {dataLength}");
            // All argument checks, the state claim and the exchange happen in ReadProcModbusRtu;
            // this method only adds debug logging around it.
            int result = ReadProcModbusRtu(slaveAddress, dataType, startAddress, dataLength, ref refReadBuffer);
            this._logger.DebugLog("readBuffer = " + BitConverter.ToString(refReadBuffer ?? new byte[0]));
            this._logger.DebugLog("result = " + result);
            return result;
        }

        /// <summary>
        /// レジスタ書き込み処理
        /// 引数データチェック
        /// </summary>
        /// <param name="dataType">アクセスデータタイプ</param>
        /// <param name="startAddress">アクセス開始アドレス</param>
        /// <param name="dataLength">アクセスリクエストデータ数</param>
        /// <param name="writeBuffer">書き込みデータ格納配列</param>
        /// <param name="refResponseBuffer">応答データ格納配列</param>
        /// <param name="slaveAddress">スレーブアドレス</param>
        /// <returns>実行結果</returns>
        /// 
        public int WriteModbusRtu(byte dataType, int startAddress, int dataLength, byte[] writeBuffer, ref byte[] refResponseBuffer, byte slaveAddress)
        {
            this._logger.DebugLog("start");
            this._logger.DebugLog($"dataType = {dataType} / startAddress = {startAddress} / dataLength = {dataLength}");
            byte[] requestCommand = null;
            int result = (int)ModbusRTUResult.COMM_Error;
            ModbusRtuDu refDu = null;
            string errorMessage = null;

            // Only HREG (function 16) and COIL (function 15) can be written; the other read types
            // get Argument_Error.
            if (dataType != ReadDataType.HREG && dataType != ReadDataType.COIL)
            {
                return (int)ModbusRTUResult.Argument_Error;
            }

            // refResponseBuffer must be non-null on entry even though a received reply replaces
            // it.
            if (writeBuffer == null || refResponseBuffer == null)
            {
                return (int)ModbusRTUResult.Argument_Error;
            }
            this._logger.DebugLog("writeBuffer = " + BitConverter.ToString(writeBuffer));

            // The range 0 to 65535 is exactly what fits the ushort cast at the MakeWriteRequest
            // call.
            if (startAddress < 0 || 65535 < startAddress)
            {
                return (int)ModbusRTUResult.Argument_Error;
            }

            if (dataType == ReadDataType.HREG)
            {
                // MakeWriteRequest checks the same bounds again and also checks that writeBuffer
                // has the matching byte count.
                if (dataLength < FrameFormat.Request.WriteMultipleRegisters.QUANTITY_OF_REGISTERS_MIN_VALUE || dataLength > FrameFormat.Request.WriteMultipleRegisters.QUANTITY_OF_REGISTERS_MAX_VALUE)
                {
                    return (int)ModbusRTUResult.Argument_Error;
                }
            }

            if (dataType == ReadDataType.COIL)
            {
                if (dataLength < FrameFormat.Request.WriteMultipleCoils.QUANTITY_OF_OUTPUTS_MIN_VALUE || dataLength > FrameFormat.Request.WriteMultipleCoils.QUANTITY_OF_OUTPUTS_MAX_VALUE)
                {
                    return (int)ModbusRTUResult.Argument_Error;
                }
            }

            // Checking and setting the state in one lock means two threads cannot both reach the
            // exchange; the second one gets Busy.
            lock (this._stateLock)
            {
                if (this._instanceState == State.WaitingConnection)
                {
                    return (int)ModbusRTUResult.Instance_Error;
                }
                if (this._instanceState == State.WaitingResponse ||
                    this._instanceState == State.TimeOut)
                {
                    return (int)ModbusRTUResult.Busy;
                }
                this._instanceState = State.WaitingResponse;
            }

            try
            {
                // For example, 10 coils need a writeBuffer of ceil(10/8) = 2 bytes and 3 registers
                // need 6 bytes; any other length throws ArgumentException, which the catch below
                // turns into COMM_Error.
                requestCommand = MakeWriteRequest(slaveAddress, dataType, (ushort)startAddress, (ushort)dataLength, writeBuffer);
                // The return value is not used: a format or CRC error returns -1 and leaves refDu
                // null, so result stays COMM_Error; running out of retries or having no open port
                // throws instead.
                GetResponseDU(requestCommand, ref refDu);

                if (refDu != null && refDu.Du != null)
                {
                    // For an 8-byte echo of function 15 or 16, GetData returns the three bytes at
                    // offsets 3 to 5; an exception reply gives its address and function bytes.
                    refResponseBuffer = refDu.GetData();
                    if (IsExceptionDU(refDu.Du))
                    {
                        result = (int)ModbusRTUResult.Exception_Response;
                    }
                    else
                    {
                        result = (int)ModbusRTUResult.OK;
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                // Every exception, including the ArgumentException from MakeWriteRequest and those
                // rethrown by GetResponseDU, ends as COMM_Error with its message in the log.
                errorMessage = e.Message;
                result = (int)ModbusRTUResult.COMM_Error;
                return result;
            }
            finally
            {
                lock (this._stateLock)
                {
                    if (this._instanceState == State.WaitingResponse)
                    {
                        this._instanceState = State.WaitingSendCommand;
                    }
                }
                // requestCommand is null when MakeWriteRequest threw, so nothing was sent and no
                // request line is logged.
                if(requestCommand != null)
                {
                    Framework.Instance.LogManager.ComLog(true, result == (int)ModbusRTUResult.OK, ComType.ModbusRtu, requestCommand, errorMessage);
                }
                // refDu is set only for a frame that passed the CRC check; a rejected frame was
                // already logged inside GetResponseDU.
                if (refDu != null)
                {
                    Framework.Instance.LogManager.ComLog(false, result == (int)ModbusRTUResult.OK, ComType.ModbusRtu, refDu.RawData, errorMessage);
                }
                this._logger.DebugLog("responseBuffer = " + BitConverter.ToString(refResponseBuffer));
                this._logger.DebugLog("result = " + result);
            }
        }
        #endregion

        #region "-----private method-----"
        /// <summary>
        /// Modlubus RTU データ読み出し実行
        /// 引数データチェック
        /// 共通引数作成処理実行
        /// 引数作成処理実行
        /// ポート送受信データ実行
        /// 応答処理
        /// </summary>
        /// <param name="slaveAddress">スレーブアドレス</param>
        /// <param name="dataType">アクセスデータタイプ</param>
        /// <param name="startAddress">アクセス開始アドレス</param>
        /// <param name="dataLength">アクセスリクエストデータ数</param>
        /// <param name="refReadBuffer">読み出しデータ格納配列</param>
        /// <returns>実行結果</returns>
        private int ReadProcModbusRtu(byte slaveAddress, byte dataType, int startAddress, int dataLength, ref byte[] refReadBuffer)
        {
            byte[] requestCommand = null;
            ModbusRtuDu refDu = null;
            int result = (int)ModbusRTUResult.COMM_Error;
            string errorMessage = null;

            // Each of the four readable types maps to one of functions 1 to 4 in
            // ConvertFromDataTypeToFunctionCode; anything else is rejected here, before the state
            // is claimed.
            if (dataType == ReadDataType.COIL ||
                dataType == ReadDataType.ISTS ||
                dataType == ReadDataType.HREG ||
                dataType == ReadDataType.IREG)
            {
                //NOP
            }
            else
            {
                return (int)ModbusRTUResult.Argument_Error;
            }

            if (startAddress < 0 || 65535 < startAddress)
            {
                return (int)ModbusRTUResult.Argument_Error;
            }

            // A count of zero or less is refused; no upper limit is checked here.
            if (dataLength <= 0)
            {
                return (int)ModbusRTUResult.Argument_Error;
            }

            lock (this._stateLock)
            {
                if (this._instanceState == State.WaitingConnection)
                {
                    return (int)ModbusRTUResult.Instance_Error;
                }
                if (this._instanceState == State.WaitingResponse ||
                    this._instanceState == State.TimeOut)
                {
                    return (int)ModbusRTUResult.Busy;
                }
                this._instanceState = State.WaitingResponse;
            }

            try
            {
                // For example, HREG at 0x0010 with count 2 goes out as slave, 3, 0x00 0x10, 0x00
                // 0x02 and two CRC bytes.
                requestCommand = MakeReadRequest(slaveAddress, dataType, (ushort)startAddress, (ushort)dataLength);
                GetResponseDU(requestCommand, ref refDu);
                result = (int)ModbusRTUResult.COMM_Error;
                if (refDu != null && refDu.Du != null)
                {
                    // A function 3 reply with byte count 4 is a 9-byte frame, and GetData returns
                    // its 4 data bytes from offset 3, dropping address, function, count and CRC.
                    refReadBuffer = refDu.GetData();
                    if (IsExceptionDU(refDu.Du))
                    {
                        result = (int)ModbusRTUResult.Exception_Response;
                    }
                    else
                    {
                        result = (int)ModbusRTUResult.OK;
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                // Running out of retries, a missing or closed port and any other exception all end
                // as COMM_Error.
                errorMessage = e.Message;
                result = (int)ModbusRTUResult.COMM_Error;
                return result;
            }
            finally
            {
                lock (this._stateLock)
                {
                    if (this._instanceState == State.WaitingResponse)
                    {
                        this._instanceState = State.WaitingSendCommand;
                    }
                }
                if (requestCommand != null)
                {
                    Framework.Instance.LogManager.ComLog(true, result == (int)ModbusRTUResult.OK, ComType.ModbusRtu, requestCommand, errorMessage);
                }
                if (refDu != null)
                {
                    Framework.Instance.LogManager.ComLog(false, result == (int)ModbusRTUResult.OK, ComType.ModbusRtu, refDu.RawData, errorMessage);
                }
            }
        }

        /// <summary>
        /// Modlubus RTU Write実行処理
        /// 
        /// 引数データチェック
        /// 共通引数作成処理実行
        /// 引数作成処理実行
        /// ポート送受信データ実行
        /// 応答処理
        /// </summary>
        /// <param name="slaveAddress">スレーブアドレス</param>
        /// <param name="dataType">アクセスデータタイプ</param>
        /// <param name="startAddress">アクセス開始アドレス</param>
        /// <param name="dataLength">アクセスリクエストデータ数</param>
        /// <param name="writeBuffer">書き込みデータ格納配列</param>
        /// <param name="refResponseBuffer">応答データ格納配列</param>
        /// <returns>実行結果</returns>
        /// 
        private int WriteProcModbusRtu(byte slaveAddress, byte dataType, int startAddress, int dataLength, byte[] writeBuffer, ref byte[] refResponseBuffer)
        {
            byte[] requestCommand = null;

            if (dataType == ReadDataType.HREG ||
                dataType == ReadDataType.COIL)
            {
                //NOP
            }
            else
            {
                return (int)ModbusRTUResult.Argument_Error;
            }

            if (startAddress < 0 || 65535 < startAddress)
            {
                return (int)ModbusRTUResult.Argument_Error;
            }

            lock (this._stateLock)
            {
                if (this._instanceState == State.WaitingConnection)
                {
                    return (int)ModbusRTUResult.Instance_Error;
                }
                if (this._instanceState == State.WaitingResponse ||
                    this._instanceState == State.TimeOut)
                {
                    return (int)ModbusRTUResult.Busy;
                }
                this._instanceState = State.WaitingResponse;
            }

            try
            {
                requestCommand = MakeWriteRequest(
                    slaveAddress, ConvertFromDataTypeToFunctionCode(dataType),
                    (ushort)startAddress, (ushort)dataLength, writeBuffer);

                ModbusRtuDu refDu = null;
                // A format or CRC error becomes a plain Exception here; the ArgumentException
                // handler does not catch it, so it reaches the caller after the finally.
                if (this.GetResponseDU(requestCommand, ref refDu) < 0)
                {
                    throw new Exception();
                }
                int result = (int)ModbusRTUResult.COMM_Error;
                if (refDu != null && refDu.Du != null)
                {
                    refResponseBuffer = refDu.GetData();

                    if (IsExceptionDU(refDu.Du))
                    {
                        result = (int)ModbusRTUResult.Exception_Response;
                    }
                    else
                    {
                        result = (int)ModbusRTUResult.OK;
                    }
                }

                return result;
            }
            catch (ArgumentException e)
            {
                this._logger.DebugLog(e.ToString() + ":" + e.Message);
                return (int)ModbusRTUResult.Argument_Error;
            }
            finally
            {
                lock (this._stateLock)
                {
                    if (this._instanceState == State.WaitingResponse)
                    {
                        this._instanceState = State.WaitingSendCommand;
                    }
                }
            }
        }

        /// <summary>
        /// Modlubus RTU データ読み出しリクエスト文字列作成
        /// 
        /// Modlubus RTU リード処理に使用する
        /// リクエスト文字列を作成する。
        /// </summary>
        /// <param name="slaveAddress">スレーブアドレス</param>
        /// <param name="dataType">アクセスデータタイプ</param>
        /// <param name="startAddress">アクセス開始アドレス</param>
        /// <param name="dataLength">アクセスリクエストデータ数</param>
        /// <returns>文字列作成結果</returns>
        private static byte[] MakeReadRequest(byte slaveAddress, byte dataType, ushort startAddress, ushort dataLength)
        {
            // Eight bytes are written: address, function, start address (2), count (2) and CRC
            // (2).
            byte[] buffer = new byte[FrameFormat.READ_REQUEST_SIZE];
            int count = 0;

            buffer[count++] = slaveAddress;

            buffer[count++] = ConvertFromDataTypeToFunctionCode(dataType);

            // On a little-endian host GetBytes puts the low byte at index 0, so taking [1] then
            // [0] sends the high byte first: 0x0102 goes out as 0x01, 0x02.
            buffer[count++] = System.BitConverter.GetBytes(startAddress)[1];
            buffer[count++] = System.BitConverter.GetBytes(startAddress)[0];

            buffer[count++] = System.BitConverter.GetBytes(dataLength)[1];
            buffer[count++] = System.BitConverter.GetBytes(dataLength)[0];

            // The CRC covers every byte before the last CRC_SIZE; CalcCrc returns it byte-swapped,
            // so writing [1] then [0] sends the CRC low byte first.
            ushort crc = CalcCrc(buffer, buffer.Length - FrameFormat.CRC_SIZE);
            buffer[count++] = System.BitConverter.GetBytes(crc)[1];
            buffer[count++] = System.BitConverter.GetBytes(crc)[0];

            return buffer;
        }
        /// <summary>
        /// Modlubus RTU レスポンスリクエストコマンド
        /// </summary>
        /// <param name="slaveAddress">スレーブアドレス</param>
        /// <param name="dataType">データタイプ</param>
        /// <returns>リクエストコマンド文字列</returns>
        private static byte[] MakeSlaveRequest(byte slaveAddress, byte dataType)
        {
            // Address, function 17 and CRC, with the CRC over the bytes before the last CRC_SIZE
            // and in the same byte order as the read request.
            byte[] buffer = new byte[FrameFormat.RtuFormat.SIZE];
            int count = 0;

            buffer[count++] = slaveAddress;
            buffer[count++] = FunctionCode17;
            ushort crc = CalcCrc(buffer, buffer.Length - FrameFormat.CRC_SIZE);
            buffer[count++] = System.BitConverter.GetBytes(crc)[1];
            buffer[count++] = System.BitConverter.GetBytes(crc)[0];

            return buffer;
        }

        /// <summary>
        /// Gives the total length the frame being received must reach, judged from the bytes seen
        /// so far; GetResponseDU calls it after every byte and stops once the count reaches it.
        /// </summary>
        private int CalcResponseSize(byte[] data, int dataCount)
        {
            // Until four bytes have arrived, 4 is returned so the loop keeps reading; by then the
            // function byte and, for reads, the byte count at index 2 are available.
            if (dataCount < 4)
            {
                return 4;
            }
            // A function byte at or above EXCEPTION_CODE_OFFSET marks an exception reply, which
            // has a fixed size whatever the function.
            if (data[1] >= FrameFormat.Response.EXCEPTION_CODE_OFFSET) //Exception response
            {
                return FrameFormat.Response.EXCEPTION_MESSAGE_SIZE;
            }
            int functionCode = data[1];

            switch (functionCode)
            {
                case FunctionCode1:
                case FunctionCode2:
                case FunctionCode3:
                case FunctionCode4:
                    // data[2] is the byte count sent by the slave; a count of 4 makes the frame
                    // READ_HEADER_SIZE + 4 + CRC_SIZE bytes.
                    return FrameFormat.READ_HEADER_SIZE + data[2] + FrameFormat.CRC_SIZE;
                case FunctionCode15:
                case FunctionCode16:
                    // A function 15 or 16 echo is address, function, start (2), quantity (2) and
                    // CRC (2), 8 bytes in all.
                    return 8;
                // Only replies to the read and write requests built here are sized. Any other
                // function code ends the receive with -1.
                default:
                    return -1;
            }
        }
        /// <summary>
        /// リクエスト文字列を送信し、成功した場合ModbusRtuDu化して返却を行う。
        /// </summary>
        /// <param name="requestCommand">コマンド文字列</param>
        /// <param name="refDu"></param>
        /// <returns></returns>
        private int GetResponseDU(byte[] requestCommand, ref ModbusRtuDu refDu)
        {
            long timeout = 0;
            int maxRetryCount = 0;
            int result = 0;

            // Copied once under the lock, so a SettingModbusRtu call during this exchange applies
            // only to the next one.
            lock (this._settingLock)
            {
                timeout = this._timeout;
                maxRetryCount = this._retryCount;
            }
            int retryCount = 0;

            try
            {
                // Without a port, or with one that is not open, an IOException is thrown before
                // anything is sent; the read and write callers turn it into a result code.
                if (this._rtuSerialPortInstance == null)
                {
                    result = 0;
                    throw new IOException();
                }
                if (!this._rtuSerialPortInstance.IsOpen)
                {
                    this._rtuSerialPortInstance.Close();
                    throw new IOException();
                }

                // （受信バッファのデータを全て破棄して）送信する
                this._rtuSerialPortInstance.DiscardInBuffer();
                // Both buffers are emptied first, so leftover bytes from an earlier exchange are
                // not read as part of this reply.
                this._rtuSerialPortInstance.DiscardOutBuffer();
                this._rtuSerialPortInstance.Write(requestCommand, 0, requestCommand.Length);

                Stopwatch sw = Stopwatch.StartNew();
                // Each ReadByte waits at most READTIMEOUT ms and then throws TimeoutException,
                // which is handled below.
                this._rtuSerialPortInstance.ReadTimeout = READTIMEOUT;

                byte[] receivedCommand = new byte[1024];
                // 戻りを受信
                while (true)
                {
                    try
                    {
                        // result is both the number of bytes received and the index of the next
                        // free slot.
                        receivedCommand[result] = (byte)this._rtuSerialPortInstance.ReadByte();
                        result++;

                        // The expected size is recomputed after every byte, because it is only
                        // known once the function byte and byte count have arrived.
                        int responseSize = this.CalcResponseSize(receivedCommand, result);

                        // フレームフォーマットエラー
                        if(responseSize == -1)
                        {
                            Framework.Instance.LogManager.ComLog(false, false, ComType.ModbusRtu, receivedCommand.Take(result).ToArray(), "フォーマットエラー");
                            // The exchange ends with -1 and no refDu; any bytes still in the port
                            // are discarded at the next send.
                            return -1;
                        }

                        if (result >= responseSize)
                        {
                            // CRC不正の場合
                            if (ChangeEndian(BitConverter.ToUInt16(receivedCommand, result - FrameFormat.CRC_SIZE)) != CalcCrc(receivedCommand, result - FrameFormat.CRC_SIZE))
                            {
                                Framework.Instance.LogManager.ComLog(false, false, 
                                    ComType.ModbusRtu, receivedCommand.Take(result).ToArray(), "CRCエラー");
                                return -1;
                            }
                            byte[] du = new byte[result];
                            Array.Copy(receivedCommand, du, result);
                            // ModbusRtuDu throws ArgumentException for frames shorter than
                            // RtuFormat.SIZE, and that exception leaves through the catch below.
                            refDu = new ModbusRtuDu(du);
                            // The state is still WaitingResponse during this pause, so no other
                            // request can be sent until the line has been quiet for
                            // SILENT_INTERVAL ms.
                            Thread.Sleep(SILENT_INTERVAL);
                            return result;
                        }
                    }
                    // ReadByte でタイムアウトした場合はタイムアウト確認
                    catch (TimeoutException)
                    {
                        // With the defaults (timeout 500, retries 5), every ReadByte timeout takes
                        // about 1000 ms, more than 500, so each one uses a retry; retryCount
                        // climbs from 0 to 6 and the seventh timeout throws, about 7.6 s after
                        // sending, counting the 100 ms pauses.
                        if (sw.ElapsedMilliseconds > timeout)
                        {
                            sw.Stop();
                            // retryCount is checked before it is incremented, so maxRetryCount
                            // retries allow maxRetryCount + 2 windows; with 0, the second expired
                            // window throws.
                            if (retryCount > maxRetryCount)
                            {
                                throw new RetryOutException();
                            }
                            retryCount++;
                            // A fresh window starts, and the request is not sent again.
                            sw.Reset();
                            sw.Start();
                        }
                        // Bytes arriving during this pause stay in the port's input buffer and are
                        // read on the next pass.
                        Thread.Sleep(TIMER_RESOLUTION);
                    }
                }
            }
            catch (Exception e)
            {
                string message = e.Message;
                result = 0;
                // Rethrown unchanged; the read and write callers map it to a result code.
                throw;
            }
        }
        /// <summary>
        /// Modlubus RTU データ書き込みリクエスト文字列作文字作成
        /// 
        /// Modlubus RTU ライト処理に使用する
        /// リクエスト文字列を作成する。
        /// </summary>
        /// <param name="slaveAddress">スレーブアドレス</param>
        /// <param name="dataType">データアクセスタイプ</param>
        /// <param name="startAddress">先頭アドレス</param>
        /// <param name="quantity">データ個数</param>
        /// <param name="sendData">書き込みデータ</param>
        /// <returns>リクエスト文字列</returns>
        /// 
        private static byte[] MakeWriteRequest(byte slaveAddress, byte dataType, ushort startAddress, ushort quantity, byte[] sendData)
        {
            // Nine fixed bytes: address, function, start (2), quantity (2), byte count (1) and CRC
            // (2), with the data between the byte count and the CRC.
            byte[] buffer = new byte[9 + sendData.Length];
            int count = 0;
            buffer[count++] = slaveAddress;

            byte dataSize = 0;
            byte functionCode = 0;

            // choose funcion code
            if (dataType == ReadDataType.COIL)
            {
                functionCode = FunctionCode15;
                // Coils are packed eight per byte, rounding up: 10 coils need 2 bytes, 16 need 2
                // and 17 need 3.
                dataSize = (byte)Math.Ceiling((decimal)quantity / 8);
                if (quantity < FrameFormat.Request.WriteMultipleCoils.QUANTITY_OF_OUTPUTS_MIN_VALUE || quantity > FrameFormat.Request.WriteMultipleCoils.QUANTITY_OF_OUTPUTS_MAX_VALUE)
                {
                    throw new ArgumentException("Out of range.", "Quentity of Outputs");
                }
            }
            else
            {
                functionCode = FunctionCode16;
                // Each register takes two bytes, so 3 registers need 6.
                dataSize = (byte)(2 * quantity);
                if (quantity < FrameFormat.Request.WriteMultipleRegisters.QUANTITY_OF_REGISTERS_MIN_VALUE || quantity > FrameFormat.Request.WriteMultipleRegisters.QUANTITY_OF_REGISTERS_MAX_VALUE)
                {
                    throw new ArgumentException("Out of range.", "Quentity of Registers");
                }
            }
            // Thrown before the request is used, so nothing is sent; callers map this
            // ArgumentException to a result code.
            if (dataSize != sendData.Length)
            {
                throw new ArgumentException("Data size to send is not corresponding to quantity of Coil(or Register). ");
            }

            buffer[count++] = functionCode;

            buffer[count++] = System.BitConverter.GetBytes(startAddress)[1];
            buffer[count++] = System.BitConverter.GetBytes(startAddress)[0];

            buffer[count++] = System.BitConverter.GetBytes(quantity)[1];
            buffer[count++] = System.BitConverter.GetBytes(quantity)[0];

            buffer[count++] = dataSize;

            // Data bytes are copied as given, so the bit packing of coils and the byte order of
            // registers are up to the caller.
            Array.Copy(sendData, 0, buffer, count, sendData.Length);

            ushort crc = CalcCrc(buffer, buffer.Length - FrameFormat.CRC_SIZE);
            buffer[buffer.Length - FrameFormat.CRC_SIZE] = System.BitConverter.GetBytes(crc)[1];
            buffer[buffer.Length - 1] = System.BitConverter.GetBytes(crc)[0];

            return buffer;
        }

        /// <summary>
        /// 16Bitワード配列からCRC数値計算
        /// </summary>
        /// <param name="buf">16Bitワード配列</param>
        /// <param name="length">配列長さ</param>
        /// <returns>データから求めたCRC値</returns>
        public static ushort CalcCrc(byte[] buf, int length)
        {
            // Starts at 0xFFFF and shifts right with the reflected polynomial 0xA001, the CRC-16
            // used by Modbus RTU.
            uint crc = 0xFFFF;
            uint number = 0;

            // Only the first length bytes are used, so callers pass the frame length minus
            // CRC_SIZE.
            for (int i = 0; i < length; i++)
            {
                crc = crc ^ buf[i];
                for (int j = 0; j < 8; j++)
                {
                    number = crc & 0x01;
                    crc = crc >> 1;
                    if (number == 1)
                    {
                        crc = crc ^ 0xA001;
                    }
                }
            }
            // Returned byte-swapped: a raw CRC of 0x1234 comes back as 0x3412, whose GetBytes on a
            // little-endian host is 0x12, 0x34, so writing [1] then [0] sends 0x34 then 0x12, low
            // byte first.
            return ChangeEndian(Convert.ToUInt16(crc & 0xFFFF));

        }

        /// <summary>
        /// 16BitエンディアンLSB MSBと変換
        /// </summary>
        /// <param name="word">エンディアン変換する数値</param>
        /// <returns>エンディアン変換した数値</returns>
        private static ushort ChangeEndian(ushort word)
        {
            // Swaps the two bytes, so 0x1234 becomes 0x3412; applying it twice gives back the
            // input.
            uint lsb = Convert.ToUInt32(word) & 0x00FF;
            uint msb = Convert.ToUInt32(word >> 8);

            return Convert.ToUInt16(((lsb << 8) | msb) & 0xFFFF);
        }

        /// <summary>
        /// 応答データが例外応答かどうかを判定する
        /// </summary>
        /// <param name="du">解析データユニット</param>
        /// <returns>Exception発生の有無</returns>
        private bool IsExceptionDU(byte[] du)
        {
            bool isException = false;
            // Looks only at the function byte at index 1.
            if (du[1] >= FrameFormat.Response.EXCEPTION_CODE_OFFSET)
            {
                isException = true;
            }
            return isException;
        }

        /// <summary>
        /// データタイプを機能コードに変換
        /// </summary>
        /// <param name="dataType">データタイプ</param>
        /// <returns>機能コード</returns>
        private static byte ConvertFromDataTypeToFunctionCode(byte dataType)
        {
            // Gives the read function code for each type; writes choose 15 or 16 in
            // MakeWriteRequest instead, and any other type throws ArgumentException.
            switch (dataType)
            {
                case ReadDataType.HREG:
                    return FunctionCode3;
                case ReadDataType.IREG:
                    return FunctionCode4;
                case ReadDataType.COIL:
                    return FunctionCode1;
                case ReadDataType.ISTS:
                    return FunctionCode2;
                default:
                    throw new ArgumentException("Invalid dataType");
            }
        }
        #endregion

        #region "-----enum-----"
        /// <summary>
        /// ModlubusRTUライブラリ状態を定義する
        /// </summary>
        private enum State
        {
            WaitingConnection = 0
            ,WaitingSendCommand = 1
            ,WaitingResponse = 2
            ,TimeOut = 3
        }

        #endregion
        #region -----内部クラス-----
        /// <summary>
        /// ModbusRTUレスポンスデータユニット
        /// </summary>
        internal class ModbusRtuDu
        {
            /// <summary>
            /// Private copy of the received frame; RawData keeps the array the constructor was
            /// given.
            /// </summary>
            private byte[] _du;

            /// <summary>
            /// レスポンスデータ書き込み
            /// </summary>
            public byte[] RawData { get; set; }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="source">レスポンスデータ格納配列</param>
            public ModbusRtuDu(byte[] source)
            {
                if (source.Length < FrameFormat.RtuFormat.SIZE)
                {
                    throw new ArgumentException("too short source");
                }
                if(source.Length >= FrameFormat.RtuFormat.SIZE)
                {
                    int length = source.Length;
                    this._du = new byte[length];
                    Array.Copy(source, 0, this._du, 0, length);
                }
                // RawData is the caller's array itself, not the copy, and it is what the read and
                // write methods log.
                this.RawData = source;
            }

            /// <summary>
            /// Du配列から応答データを取得し、返却する
            /// </summary>
            /// <returns>応答データ</returns>
            public byte[] GetData()
            {
                // The function byte decides how the payload is cut out.
                byte functionCode = this._du[1];
                byte[] result = null;

                // For an exception reply, only the address and function bytes are returned, as a
                // 2-byte array.
                if(functionCode > 0x80) // Exception response
                {
                    if(this._du.Length > 2)
                    {
                        result = new byte[2];
                        result[0] = this._du[0];
                        result[1] = this._du[1];                        
                    }
                }
                else if (functionCode == FunctionCode1 ||
                    functionCode == FunctionCode2 ||
                    functionCode == FunctionCode3 ||
                    functionCode == FunctionCode4)
                {
                    if (this._du.Length > 3)
                    {
                        // Drops the three leading bytes and the two CRC bytes: a 9-byte frame
                        // gives 4 bytes from offset 3.
                        result = new byte[this._du.Length - 5];
                        Array.Copy(this._du, 3, result, 0, result.Length);
                    }
                }
                else if (functionCode == FunctionCode15 || 
                    functionCode == FunctionCode16)
                {
                    if (this._du.Length > 3)
                    {
                        // Cut like a read reply: an 8-byte echo gives the 3 bytes at offsets 3 to
                        // 5.
                        result = new byte[this._du.Length - 5];
                        Array.Copy(this._du, 3, result, 0, result.Length);
                    }
                }
                else if (functionCode == FunctionCode17)
                {
                    if (this._du.Length > 4)
                    {
                        result = new byte[1];
                        Array.Copy(this._du, 3, result, 0, result.Length);
                    }
                }
                else
                {
                    // ReadProcModbusRtu and WriteModbusRtu report this as COMM_Error.
                    throw new ArgumentException("Irregal function code received.");
                }

                return result;
            }

            /// <summary>
            /// Returns the internal array itself, so a caller's changes reach GetData.
            /// </summary>
            public byte[] Du
            {
                get { return this._du; }
            }
        }

        #endregion
    }
}
