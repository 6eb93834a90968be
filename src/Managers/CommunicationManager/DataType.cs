using System;

namespace Welbetor.VZeroSettings.Managers.CommunicationManager
{
    /// <summary>
    /// ADDR_DATA型を表す定数
    /// </summary>
    public static class DataType
    {
        /// <summary>
        /// COIL
        /// </summary>
        public const Byte TYPE_COIL = 1;

        /// <summary>
        /// DiscreteInputs
        /// </summary>
        public const Byte INPUT_STATUS = 2;

        /// <summary>
        /// InputReregister
        /// </summary>
        public const Byte INPUT_REGISTER = 3;

        /// <summary>
        /// HoldingRegister
        /// </summary>
        public const Byte HOLD_REGISTER = 4;

    }
}
