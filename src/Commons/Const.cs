/*
 * Holds the application's shared constants: limits for ID, password, IP and MAC entry, format and
 * type-name strings, folder and culture names, and the table of input ranges. SIGNAL_RANGE_DIC
 * maps each range code to an InputSignalType whose ID repeats the key. The keys skip some codes
 * (7, 12, 13 and 20 among them), so lookups must test for a key rather than index a list. Each TC
 * and RTD entry carries a Fahrenheit SignalRange as its second range, while OFF, voltage,
 * unified-signal and resistor entries pass null there. The nested CommonConst copies Modbus
 * data-type and function-code constants from CommunicationManager so callers can reach them from
 * here.
 */
using System;
using System.Collections.Generic;


namespace Welbetor.VZeroSettings.Commons
{
    /// <summary>
    /// 定数定義クラス
    /// </summary>
    public class Const
    {
        ////UI表示用最大ID・PASS文字数（UTF-32文字数）
        public const int IDPASS_STRING_MAX = 16;

        ////UI表示用最大ID・PASS文字数(バイト数)
        public const int IDPASS_BYTE_MAX = IDPASS_STRING_MAX * 2  + 1;

        //ToString時のフォーマット
        public const string FloatPointFormat = "F4";
        /// <summary>
        /// These strings equal the .NET Type.Name of the matching primitive types
        /// (typeof(ushort).Name is "UInt16"). They must stay const because Util.TryParseByTypename
        /// and Util.ParseByTypename use them as switch case labels, which need compile-time
        /// constants.
        /// </summary>
        public const string TYPE_UINT8 = "Byte";
        public const string TYPE_UINT16 = "UInt16";
        public const string TYPE_UINT32 = "UInt32";
        public const string TYPE_INT8 = "SByte";
        public const string TYPE_INT16 = "Int16";
        public const string TYPE_INT32 = "Int32";
        public const string TYPE_SINGLE = "Single";
        public const string TYPE_DOUBLE = "Double";
        /// <summary>
        /// Neither switch in Util has a case for TYPE_STRING, so passing it there yields false or
        /// null.
        /// </summary>
        public const string TYPE_STRING = "String";

        /// <summary>
        /// EXE_NAME, USER_FOLDER_NAME and ApplicationName hold the same text but are separate
        /// fields, so changing one leaves the others as they are. Util.GetUserPath uses
        /// USER_FOLDER_NAME, and Util.GetTempPath uses ApplicationName.
        /// </summary>
        public static readonly string EXE_NAME = "VZConfig";                      //アプリケーション実行ファイル名
        public static readonly string UNIQUE_NAME = "VZConfig-0630EE3D-C760-407D-81D0-EDD2BAAC1D3F";
        public static readonly string USER_FOLDER_NAME = "VZConfig";              //USERフォルダフォルダ名称
        /// <summary>
        /// Util.GetTempPath joins this under LocalApplicationData and ApplicationName, giving a
        /// path that ends in VZConfig\temp.
        /// </summary>
        public static readonly string TEMP_FOLDER_NAME = "temp";                  //tempフォルダ名称

        public static readonly string ADDR_VERSION = "R1.02.01";                 //アドレステーブルバージョン
        public static readonly string APP_VERSION = "R1.02.01";            //VZConfig.exeのバージョン

        /// <summary>
        /// Milliseconds per second: a 3000 ms value divided by MS_TO_S gives 3 s.
        /// </summary>
        public static readonly int MS_TO_S = 1000;
        /// <summary>
        /// A Modbus register is 16 bits, so multiplying a register count by REG_TO_BYTE gives
        /// bytes: 4 registers are 8 bytes.
        /// </summary>
        public static readonly int REG_TO_BYTE = 2;

        /// <summary>
        /// These two limits are plain static fields, not const or readonly, so an assignment
        /// anywhere changes the limits that Handler's paste and typing checks apply. 15 fits the
        /// longest dotted IPv4 form, four three-digit groups and three dots.
        /// </summary>
        public static int IPSTRING_MAX = 15;    ////入力最大文字数(IP)
        /// <summary>
        /// 17 fits six two-digit hex pairs joined by five hyphens (6×2+5). Util.IsMACElementInput
        /// admits hyphens but not colons.
        /// </summary>
        public static int MACSTRING_MAX = 17;   ////入力最大文字数(MAC)

        /// <summary>
        /// Also used as the caption of Util.ShowWindowsErrorDialog and as the middle folder in
        /// Util.GetTempPath.
        /// </summary>
        public static readonly string ApplicationName = "VZConfig";
        public static readonly string ConnectionMethodEther = "Ethernet";
        public static readonly string ConnectionMethodUSB = "USB";
        /// <summary>
        /// Util.GetOsCultureString returns CultureJP only when the system default culture name is
        /// exactly ja-JP, and CultureUS for every other system.
        /// </summary>
        public static readonly string CultureUS = "en-US";
        public static readonly string CultureJP = "ja-JP";

        /// <summary>
        /// Five printable ASCII characters, so it passes Util.IsAsciiOnly and fits
        /// IDPASS_STRING_MAX.
        /// </summary>
        public static readonly string DefaultIdAndPass = "USER1";

        public static readonly int ChannelMax = 8;          ////通信DIO Ch数Max
        public static readonly int DiagnosisInfMax = 20;
        public static readonly int DiagnosisShowMax = 30;

        /// <summary>
        /// ON値
        /// </summary>
        public static int ON_VALUE = 1;

        /// <summary>
        /// OFF値
        /// </summary>
        public static int OFF_VALUE = 0;

        /// <summary>
        /// 温度単位(摂氏)
        /// </summary>
        public static int UNIT_C = 0;

        /// <summary>
        /// 温度単位(華氏)
        /// </summary>
        public static int UNIT_F = 1;

        /// <summary>
        /// 入力レンジとアドレス変更する値を集めた辞書
        /// レンジ値がとびとびなので、リストじゃないよ。
        /// </summary>
        public static Dictionary<int, InputSignalType> SIGNAL_RANGE_DIC =
        new Dictionary<int, InputSignalType>() {

            {
                /* Range  1/250 50mV */
                0, new InputSignalType(0,InputSignalType.SignalType.OFF, new SignalRange(SignalRange.UnitType.None, 2, -60.00M, 60.00M),null)
            },
            {
                /* Range 2  2V */
                1, new InputSignalType(1,InputSignalType.SignalType.Voltage, new SignalRange(SignalRange.UnitType.mV, 3,-20.000M, 20.000M),null)
            },
            {
                /* Range 3  600mV */
                2, new InputSignalType(2,InputSignalType.SignalType.Voltage, new SignalRange(SignalRange.UnitType.mV, 2, -60.00M, 60.00M),null)
            },
            {
                /* Range 4  200mV */
                3, new InputSignalType(3,InputSignalType.SignalType.Voltage, new SignalRange(SignalRange.UnitType.mV, 2, -200.0M, 200.0M),null)
            },
            {
                /* Range 5  10000mV */
                4, new InputSignalType(4,InputSignalType.SignalType.Voltage, new SignalRange(SignalRange.UnitType.V, 4, -1.0000M, 1.0000M) ,null)
            },
            {
                /* Range 6  20000mV */
                5, new InputSignalType(5,InputSignalType.SignalType.Voltage, new SignalRange(SignalRange.UnitType.V, 4, -2.0000M, 2.0000M) ,null)
            },
            {
                /* Range 7  6000mV */
                6, new InputSignalType(6,InputSignalType.SignalType.Voltage, new SignalRange(SignalRange.UnitType.V, 3, -6.000M, 6.000M) ,null)
            },
            {
                /* Range 9  20V */
                8, new InputSignalType(8,InputSignalType.SignalType.Voltage, new SignalRange(SignalRange.UnitType.V, 3, -20.000M, 20.00M),null)
            },
            {
                /* Range 10  6V */
                9, new InputSignalType(9,InputSignalType.SignalType.Voltage, new SignalRange(SignalRange.UnitType.V, 2, -60.00M, 60.00M) ,null)
            },
            {
                /* Range 11  4-20mA */
                10, new InputSignalType(10,InputSignalType.SignalType.UniSignal, new SignalRange(SignalRange.UnitType.V, 4,0.4000M, 2.0000M) ,null)
            },
            {
                /* Range 12  10-50mA */
                11, new InputSignalType(11,InputSignalType.SignalType.UniSignal, new SignalRange(SignalRange.UnitType.V, 4,1.0000M, 5.0000M) ,null)
            },

            {
                /* Range 15  2kΩ */
                14, new InputSignalType(14,InputSignalType.SignalType.Resistor, new SignalRange(SignalRange.UnitType.ohm, 2, 0.00M,200.00M) ,null)
            },
            {
                /* Range 16  20kΩ */
                15, new InputSignalType(15,InputSignalType.SignalType.Resistor, new SignalRange(SignalRange.UnitType.ohm, 1, 0.0M,2000.0M) ,null)
            },

            {
                /* Range 17  B 0～1760℃ */
                16, new InputSignalType(16,InputSignalType.SignalType.TC, new SignalRange(SignalRange.UnitType.Celsius, 1, 0.0M,1760.0M), new SignalRange(SignalRange.UnitType.Fahrenheit, 1, 32.0M,3200.0M))
            },
            {
                /* Range 18  R 0～1760℃ */
                17, new InputSignalType(17,InputSignalType.SignalType.TC, new SignalRange(SignalRange.UnitType.Celsius, 1,0.0M,1760.0M), new SignalRange(SignalRange.UnitType.Fahrenheit, 1, 32.0M,3200.0M))
            },
            {
                /* Range 19  S 0～1820℃ */
                18, new InputSignalType(18,InputSignalType.SignalType.TC, new SignalRange(SignalRange.UnitType.Celsius, 1, 0.0M,1820.0M), new SignalRange(SignalRange.UnitType.Fahrenheit, 1, 32.0M,3200.0M))
            },
            {
                /* Range 20  K -270～1370℃ */
                19, new InputSignalType(19,InputSignalType.SignalType.TC, new SignalRange(SignalRange.UnitType.Celsius, 1, -270.0M,1370.0M), new SignalRange(SignalRange.UnitType.Fahrenheit, 1, -454.0M,2498.0M))
            },
            {
                /* Range 22  K -270～800℃ */
                21, new InputSignalType(21,InputSignalType.SignalType.TC, new SignalRange(SignalRange.UnitType.Celsius, 1, -270.0M,800.0M), new SignalRange(SignalRange.UnitType.Fahrenheit, 1, -454.0M,1472.0M))
            },
            {
                /* Range 23  E -200～1000℃ */
                22, new InputSignalType(22,InputSignalType.SignalType.TC, new SignalRange(SignalRange.UnitType.Celsius, 1, -200.0M,1000.0M), new SignalRange(SignalRange.UnitType.Fahrenheit, 1, -328.0M,2012.0M))
            },
            {
                /* Range 24  T -270～400℃ */
                23, new InputSignalType(23,InputSignalType.SignalType.TC, new SignalRange(SignalRange.UnitType.Celsius, 1, -270.0M,400.0M),new SignalRange(SignalRange.UnitType.Fahrenheit, 1, -454.0M,752.0M) )
            },
            {
                /* Range 25  N -270～1300℃ */
                24, new InputSignalType(24,InputSignalType.SignalType.TC, new SignalRange(SignalRange.UnitType.Celsius, 1, -270.0M,1300.0M), new SignalRange(SignalRange.UnitType.Fahrenheit, 1, -454.0M,2372.0M))
            },
            {
                /* Range 26 */
                25, new InputSignalType(25,InputSignalType.SignalType.TC, new SignalRange(SignalRange.UnitType.Celsius, 1, 0.0M,2315.0M), new SignalRange(SignalRange.UnitType.Fahrenheit, 1,32.0M,4199.00M))
            },
            {
                /* Range 27  PT100 -200～850℃  */
                26, new InputSignalType(26,InputSignalType.SignalType.RTD, new SignalRange(SignalRange.UnitType.Celsius, 1,-200.0M,850.0M) ,  new SignalRange(SignalRange.UnitType.Fahrenheit, 1,-328.0M,1562.00M))
            },
            {
                /* Range 28  PT100 */
                27, new InputSignalType(27,InputSignalType.SignalType.RTD, new SignalRange(SignalRange.UnitType.Celsius, 2,-100.00M,100.00M), new SignalRange(SignalRange.UnitType.Fahrenheit, 1,-236.0M,302.00M))
            },
            {
                /* Range 29  JPT100 */
                28, new InputSignalType(28,InputSignalType.SignalType.RTD, new SignalRange(SignalRange.UnitType.Celsius, 1,-200.0M,850.0M),new SignalRange(SignalRange.UnitType.Fahrenheit, 1,-328.0M,1562.00M) )
            },
            {
                /* Range 30  JPT100 */
                29, new InputSignalType(29,InputSignalType.SignalType.RTD, new SignalRange(SignalRange.UnitType.Celsius, 2,-100.00M,100.00M) ,new SignalRange(SignalRange.UnitType.Fahrenheit, 1,-238.0M,302.00M))
            }
        };

        /// <summary>
        /// 接続形態
        /// </summary>
        public enum ComType {

            /// <summary>Modbus Rtu</summary>
            ModbusRtu = 0,

            /// <summary>Modbus TCP</summary>
            ModbusTCP,

            /// <summary>検索</summary>
            Search,

            /// <summary>ファーム更新</summary>
            FirmUpdate
        }

        /// <summary>
        /// ModbusRTUライブラリの定数
        /// </summary>
        public class CommonConst
        {
            /// <summary>
            /// ModbusRTUライブラリの戻り値 (OK以外は0以外)
            /// </summary>
            public enum Result
            {
                /// <summary>
                /// OK is 0 and each later member takes the next integer, so Connection_Error is 1
                /// and Exception_Response is 7. Any nonzero result therefore means the call did not
                /// succeed.
                /// </summary>
                OK = 0,
                Connection_Error,
                COMM_Error,
                Otherwise_Error,
                Instance_Error,
                Argument_Error,
                Busy,
                Exception_Response,
            }

            /// <summary>
            /// アクセスデータタイプ (CommunicationManager.DataTypeと同じ値)
            /// </summary>
            public static class ReadDataType
            {
                /// <summary>
                /// These are const byte fields initialised from CommunicationManager.DataType, so
                /// those source members must themselves be compile-time constants. Changing a value
                /// there changes it here at the next build.
                /// </summary>
                public const byte COIL = Managers.CommunicationManager.DataType.TYPE_COIL;
                public const byte ISTS = Managers.CommunicationManager.DataType.INPUT_STATUS;
                public const byte IREG = Managers.CommunicationManager.DataType.INPUT_REGISTER;
                public const byte HREG = Managers.CommunicationManager.DataType.HOLD_REGISTER;
            }

            /// <summary>機能コード</summary>
            public const byte FunctionCode1 = Managers.CommunicationManager.Modbus.ModbusRTU.FrameFormat.Request.ReadCoil.FUNCTION_CODE;
            /// <summary>
            /// Each name carries the standard Modbus function code of the request class it copies:
            /// 1 read coils, 2 read discrete inputs, 3 read holding registers, 4 read input
            /// registers, 15 and 16 multiple writes, and 17 report slave ID. The values themselves
            /// come from the request classes' constants.
            /// </summary>
            public const byte FunctionCode2 = Managers.CommunicationManager.Modbus.ModbusRTU.FrameFormat.Request.ReadDiscreteInputs.FUNCTION_CODE;
            public const byte FunctionCode3 = Managers.CommunicationManager.Modbus.ModbusRTU.FrameFormat.Request.ReadHoldingRegisters.FUNCTION_CODE;
            public const byte FunctionCode4 = Managers.CommunicationManager.Modbus.ModbusRTU.FrameFormat.Request.ReadInputRegisters.FUNCTION_CODE;
            public const byte FunctionCode15 = Managers.CommunicationManager.Modbus.ModbusRTU.FrameFormat.Request.WriteMultipleCoils.FUNCTION_CODE;
            public const byte FunctionCode16 = Managers.CommunicationManager.Modbus.ModbusRTU.FrameFormat.Request.WriteMultipleRegisters.FUNCTION_CODE;
            public const byte FunctionCode17 = Managers.CommunicationManager.Modbus.ModbusRTU.FrameFormat.Request.ReportSlaveID.FUNCTION_CODE;
        }
    }
}
