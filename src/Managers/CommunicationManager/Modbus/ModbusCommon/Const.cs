/*
 * Gives the common Modbus code function-code constants taken directly from the TCP frame-format
 * classes, so the two sets stay equal by construction. It also defines a byte-backed DataType enum
 * whose members take the values of CommunicationManager.DataType.
 */
using Welbetor.VZeroSettings.Managers.CommunicationManager.Modbus.ModbusTCP;

namespace Welbetor.VZeroSettings.Managers.CommunicationManager.Modbus.ModbusCommon
{
    /// <summary>
    /// ModbusTCPライブラリの機能コード (値はModbusTCP.FrameFormatと同じ)
    /// </summary>
    public static class Const
    {
        /// <summary> 例外応答ビット </summary>
        public const byte MB_FUNC_ERR = 0x80;
        public const byte MB_FUNC_READ_COILS = FrameFormat.Request.ReadCoil.FUNCTION_CODE;
        public const byte MB_FUNC_READ_DISCRETE_INPUTS = FrameFormat.Request.ReadDiscreteInputs.FUNCTION_CODE;
        /// <summary>
        /// An exception reply carries the request's function code with MB_FUNC_ERR set, as in the
        /// Modbus standard. A refused holding-register read (0x03) therefore comes back as 0x83.
        /// </summary>
        public const byte MB_FUNC_READ_HOLDING_REGISTERS = FrameFormat.Request.ReadHoldingRegisters.FUNCTION_CODE;
        public const byte MB_FUNC_READ_INPUT_REGISTERS = FrameFormat.Request.ReadInputRegisters.FUNCTION_CODE;
        public const byte MB_FUNC_WRITE_MULTIPLE_COILS = FrameFormat.Request.WriteMultipleCoils.FUNCTION_CODE;
        public const byte MB_FUNC_WRITE_MULTIPLE_REGISTERS = FrameFormat.Request.WriteMultipleRegisters.FUNCTION_CODE;
        public const byte MB_FUNC_REPORT_SLAVE_ID = FrameFormat.Request.ReportSlaveID.FUNCTION_CODE;
    }

    /// <summary>
    /// アクセスデータタイプ (CommunicationManager.DataTypeと同じ値)
    /// </summary>
    public enum DataType : byte
    {
        /// <summary>
        /// The full name is needed because this enum is also called DataType. Each member keeps the
        /// same number as the constant it names.
        /// </summary>
        Coils = Welbetor.VZeroSettings.Managers.CommunicationManager.DataType.TYPE_COIL,
        InputStatus = Welbetor.VZeroSettings.Managers.CommunicationManager.DataType.INPUT_STATUS,
        InputRegisters = Welbetor.VZeroSettings.Managers.CommunicationManager.DataType.INPUT_REGISTER,
        HoldingRegisters = Welbetor.VZeroSettings.Managers.CommunicationManager.DataType.HOLD_REGISTER,
    }
}
