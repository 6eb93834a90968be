namespace Welbetor.VZeroSettings.Managers.CommunicationManager.Modbus.ModbusTCP
{
    /// <summary>
    /// ModbusTCPのフレームフォーマットを定義する構造体
    /// </summary>
    internal struct FrameFormat
    {
        /// <summary>
        /// ModbusTCPの UNIT ID
        /// </summary>
        public const byte UNIT_ID = 1;

        /// <summary>
        /// ModbusTCPの SLAVE ID
        /// </summary>
        public const byte SLAVE_ID = 255;

        /// <summary>
        /// The protocol ID used to all Modbus protocol requests.
        /// </summary>
        public const ushort PROTOCOL_IDENTIFIER = 0;

        /// <summary>
        /// TCPのヘッダのサイズのカウントをとり、ヘッダサイズ抜きのサイズの場所は、どこを示しています。
        /// 常々注意
        /// </summary>
        public const int MBAPHEADER_SIZE_TO_LENGTH = 6; //6

        /// <summary>
        /// TCPの状態が書かれています。
        /// </summary>
        public struct MBAPHeader
        {
            /// <summary>
            /// ヘッダの長さ
            /// </summary>
            public const int SIZE = 7;

            /// <summary>
            /// ヘッダサイズから　何バイト目から　ヘッダサイズのデータ量を書かれているか
            /// </summary>
            public const int SIZE_FROM_HEAD_TO_LENGTH = 6;

            /// <summary>
            /// トランザクション IDの上位バイト
            /// </summary>
            public const int TRANSACTION_IDENTIFIER_HI = 0;

            /// <summary>
            /// トランザクション IDの下位バイト
            /// </summary>
            public const int TRANSACTION_IDENTIFIER_LO = 1;

            /// <summary>
            /// プロトコルIDの上位バイト
            /// </summary>
            public const int PROTOCOL_IDENTIFIER_HI = 2;

            /// <summary>
            /// プロトコルIDの下位バイト
            /// </summary>
            public const int PROTOCOL_IDENTIFIER_LO = 3;

            /// <summary>
            /// Lengthの上位バイト
            /// </summary>
            public const int LENGTH_HI = 4;

            /// <summary>
            /// Lengthの下位バイト
            /// </summary>
            public const int LENGTH_LO = 5;

            /// <summary>
            /// ユニット IDが書かれています
            /// </summary>
            public const int UNIT_IDENTIFIER = 6;
        }
        /// <summary>
        /// リクエスト時の構造体
        /// </summary>
        public struct Request
        {
            /// <summary>
            /// ファンクションが書かれている場所
            /// </summary>
            public const int FUNCTION_POS = 0;

            /// <summary>
            /// リクエストのトランザクションIDの上位バイトの位置
            /// </summary>
            public const int TRANSACTION_IDENTIFIER_HI = 1;

            /// <summary>
            /// リクエストのトランザクションIDの位置
            /// </summary>
            public const int TRANSACTION_IDENTIFIER_LO = 2;

            /// <summary>
            /// リクエストを送受信するときにわかっている場所は、Functionより下のLenghthです。
            /// </summary>
            public const int READ_REQUEST_LENGTH_IN_HEADER = 6;
            /// <summary>
            /// READリクエストのサイズ
            /// </summary>
            public const int READ_REQUEST_FUNCTION_CODE_SIZE = 5;

            /// <summary>
            /// WRITE リクエストのサイズ
            /// </summary>
            public const int WRITE_REQUEST_FUNCTION_CODE_SIZE = 6;

            /// <summary>
            /// COIL リード　リクエストの構造体
            /// </summary>
            public struct ReadCoil
            {
                /// <summary>
                /// ファンクションコード
                /// </summary>
                public const byte FUNCTION_CODE = 0x01;
            }

            /// <summary>
            /// リード回路 リクエストの構造体
            /// </summary>
            public struct ReadDiscreteInputs
            {
                /// <summary>
                /// ファンクションコード
                /// </summary>
                public const byte FUNCTION_CODE = 0x02;
            }

            /// <summary>
            /// ホールディングレジスタ リクエスト構造体
            /// </summary>
            public struct ReadHoldingRegisters
            {
                /// <summary>
                /// ファンクションコード
                /// </summary>
                public const byte FUNCTION_CODE = 0x03;
            }
            /// <summary>
            /// インプットレジスタ リード リクエスト構造体
            /// </summary>
            public struct ReadInputRegisters
            {
                /// <summary>
                /// ファンクションコード
                /// </summary>
                public const byte FUNCTION_CODE = 0x04;
            }

            /// <summary>
            /// リクエスト時に使用するReportSlaveID の情報
            /// </summary>
            public struct ReportSlaveID
            {
                /// <summary>
                /// ReportSlaveID のリクエスト時のサイズ
                /// </summary>
                public const int SIZE = 1;

                /// <summary>
                /// ReportSlaveIDのファンクションコード
                /// </summary>
                public const byte FUNCTION_CODE = 0x11;

                /// <summary>
                /// ReportSlaveID のヘッダ内部の長さ データはファンクションとの長さは2
                /// </summary>
                public const byte LENGTH_IN_HEADER = 2;

            }
            /// <summary>
            /// ライト回路を使用するときのリクエスト時の構造体
            /// </summary>
            public struct WriteMultipleCoils
            {
                /// <summary>
                /// ライト回路ファンクションコード
                /// </summary>
                public const byte FUNCTION_CODE = 0x0F;

                /// <summary>
                /// 書く行列 最小値
                /// </summary>
                public const ushort STARTING_ADDRESS_MIN_VALUE = 0x0000; // 0 (0x0000) 〜 65535 (0xFFFF)
                /// <summary>
                /// 書く行列　最大値
                /// </summary>
                public const ushort STARTING_ADDRESS_MAX_VALUE = 0xFFFF;

                /// <summary>
                /// 書く出力　の最小値
                /// </summary>
                public const ushort QUANTITY_OF_OUTPUTS_MIN_VALUE = 0x0001; // 1 (0x0001) 〜 1968 (0x07B0)
                /// <summary>
                /// 書く出力　の最大値
                /// </summary>
                public const ushort QUANTITY_OF_OUTPUTS_MAX_VALUE = 0x07B0;
            }
            /// <summary>
            /// ライトレジスタ使用する構造体
            /// </summary>
            public struct WriteMultipleRegisters
            {
                /// <summary>
                /// ライトレジスタの使用時のファンクションコード
                /// </summary>
                public const byte FUNCTION_CODE = 0x10;

                /// <summary>
                /// ライトレジスタの　書く行列　の最小値
                /// </summary>
                public const ushort STARTING_ADDRESS_MIN_VALUE = 0x0000; // 0 (0x0000) 〜 65535 (0xFFFF)
                /// <summary>
                /// ライトレジスタの　書く行列　の最大値
                /// </summary>
                public const ushort STARTING_ADDRESS_MAX_VALUE = 0xFFFF;

                /// <summary>
                /// 書くレジスタの数　の最小値
                /// </summary>
                public const ushort QUANTITY_OF_REGISTERS_MIN_VALUE = 0x0001; // 1 (0x0001) 〜　123 (0x007B)
                /// <summary>
                /// 書くレジスタの数　の最大値
                /// </summary>
                public const ushort QUANTITY_OF_REGISTERS_MAX_VALUE = 0x007B;
            }
        }
        /// <summary>
        /// 応答時のもらえる構造体
        /// </summary>
        public struct Response
        {
            /// <summary>
            /// ファンクションの位置
            /// </summary>
            public const int FUNCTION_POS = 0;

            /// <summary>
            /// 応答エラーのコードは、function code + 128(0x80)　です。
            /// </summary>
            public const int EXCEPTION_CODE_OFFSET = 0x80;
        }
    }
}
