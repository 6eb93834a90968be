namespace Welbetor.VZeroSettings.Managers.CommunicationManager.Modbus.ModbusRTU
{
    /// <summary>
    /// ModbusRTUのフォーマット構造体
    /// </summary>
    struct FrameFormat
    {
        /// <summary>
        /// アドレスのサイズ
        /// </summary>
        public const int ADDRESS_SIZE = 1;

        /// <summary>
        /// ファンクションのサイズ
        /// </summary>
        public const int FUNCTION_SIZE = 1;

        /// <summary>
        /// CRCのサイズ
        /// </summary>
        public const int CRC_SIZE = 2;

        /// <summary>
        /// リードの要求メッセージのサイズ
        /// </summary>
        public const int READ_REQUEST_SIZE = 8;

        /// <summary>
        /// ライトの応答メッセージのサイズ
        /// </summary>
        public const int WRITE_RESPONSE_SIZE = 6;

        /// <summary>
        /// リードの応答メッセージを確認するのに必要な部分のサイズ。
        /// 三つの要素 slave/unit Id , function code ,Byte count
        /// </summary>
        public const int READ_HEADER_SIZE = 3;
        
        /// <summary>
        /// RTUで要求構造体
        /// </summary>
        public struct Request
        {
            /// <summary>
            /// READリクエストコードのサイズ
            /// </summary>
            public const int READ_REQUEST_FUNCTION_CODE_SIZE = 1;
            /// <summary>
            /// WRITE リクエストのサイズ
            /// </summary>
            public const int WRITE_REQUEST_FUNCTION_SIZE = 1;

            /// <summary>
            /// Function codes below match the Modbus application protocol; an exception response
            /// echoes the code plus 0x80.
            /// </summary>
            public struct ReadCoil
            {
                public const byte FUNCTION_CODE = 0x01;
            }

            public struct ReadDiscreteInputs
            {
                public const byte FUNCTION_CODE = 0x02;
            }

            public struct ReadHoldingRegisters
            {
                public const byte FUNCTION_CODE = 0x03;
            }

            public struct ReadInputRegisters
            {
                public const byte FUNCTION_CODE = 0x04;
            }

            public struct ReportSlaveID
            {
                public const byte FUNCTION_CODE = 0x11;

            }
            /// <summary>
            /// Write Multiple Coils packs outputs eight per byte behind a one-byte byte count, so
            /// 1968 outputs give 246 data bytes.
            /// </summary>
            public struct WriteMultipleCoils
            {
                public const byte FUNCTION_CODE = 0x0f;

                /// <summary>
                /// The minimum and maximum cover the whole ushort range, so any ushort start
                /// address passes a check against these limits.
                /// </summary>
                public const ushort STARTING_ADDRESS_MIN_VALUE = 0x0000; // 0 (0x0000) 〜 65535 (0xFFFF)
                public const ushort STARTING_ADDRESS_MAX_VALUE = 0xFFFF;

                public const ushort QUANTITY_OF_OUTPUTS_MIN_VALUE = 0x0001; // 1 (0x0001) 〜 1968 (0x07B0)
                public const ushort QUANTITY_OF_OUTPUTS_MAX_VALUE = 0x07B0;
            }

            /// <summary>
            /// Write Multiple Registers carries two bytes per register; 123 registers give 246 data
            /// bytes, and with address, function, start, quantity, byte count and CRC the frame is
            /// 9 + 246 = 255 bytes.
            /// </summary>
            public struct WriteMultipleRegisters
            {
                public const byte FUNCTION_CODE = 0x10;

                public const ushort STARTING_ADDRESS_MIN_VALUE = 0x0000; // 0 (0x0000) 〜 65535 (0xFFFF)
                public const ushort STARTING_ADDRESS_MAX_VALUE = 0xFFFF;

                /// <summary>
                /// The minimum keeps a zero-length write from being sent.
                /// </summary>
                public const ushort QUANTITY_OF_REGISTERS_MIN_VALUE = 0x0001; // 1 (0x0001) 〜　123 (0x007B)
                public const ushort QUANTITY_OF_REGISTERS_MAX_VALUE = 0x007B;
            }


        }
        /// <summary>
        /// Modbusか受信するエラー状態のよくくめられた構造体
        /// </summary>
        public struct Response
        {
            /// <summary>
            /// ModbusRTUの応答例外メッセージのサイズ
            /// </summary>
            public const int EXCEPTION_MESSAGE_SIZE = 5;

            /// <summary>
            /// function code　の場所
            /// </summary>
            public const int FUNCTION_POS = 1;

            /// <summary>
            /// byteのサイズ部分
            /// </summary>
            public const int BYTESIZE_POS = 2;

            /// <summary>
            /// 応答エラーのコードは、functionCodeOffet+128（80Hex）
            /// </summary>
            public const int EXCEPTION_CODE_OFFSET = 0x80;
        }
        /// <summary>
        /// Modbus RTU のフォーマットを定義する構造体
        /// </summary>
        public struct RtuFormat
        {
            /// <summary>
            /// アドレス（1）+ ファンクション（1）+ CRC(2)
            /// </summary>
            public const int SIZE = 4;

            /// <summary>
            /// アドレスの位置
            /// </summary>
            public const int ADDRESS = 0;

            /// <summary>
            /// ファンクション
            /// </summary>
            public const int FUNCTION_CODE = 1;
        }
    }
}
