using System;

namespace Welbetor.VZeroSettings.Managers.CommunicationManager
{
    /// <summary>
    /// 送受信結果を表す列挙型
    /// </summary>
    public enum Result : UInt16
    {
        /// <summary>
        /// 成功 (例外コードが応答の場合はこっちになります。)
        /// </summary>
        OK = 0,

        /// <summary>
        /// 切断 Disconnect or ConnectFail
        /// </summary>
        Disconnect_Error = 1,

        /// <summary>
        /// 切断されていないから接続できない (切断→接続でエラーが出た時は、接続リトライをしてください。)
        /// </summary>
        AlreadyConnected_Error = 2,

        /// <summary>
        /// 不正な引数（通信路、フレーム、通信ポート型）
        /// </summary>
        Argument_Error = 3,

        /// <summary>
        /// 並行エラー
        /// </summary>
        Concurrent_Error = 4,

        /// <summary>
        /// リトライエラー
        /// </summary>
        Retry_Error = 5,

        /// <summary>
        /// 相手側に正しく応答がなかった。（例外コードで返された以外）
        /// </summary>
        Receive_ExceptionCode = 7,

        /// <summary>
        /// そのほかのエラー
        /// </summary>
        Other_Error = 6,

        /// <summary>
        /// 未実装
        /// </summary>
        NotImp_Error = 255, // あえて255未実装

        // ModbusTCPライブラリでの名前
        Double_Starup = AlreadyConnected_Error,
        System_Error = Other_Error,
        Not_Connect = Disconnect_Error,
        In_Use = Concurrent_Error,
        Response_Exception_Error = Receive_ExceptionCode,
        Retry_Out = Retry_Error,
    }
}
