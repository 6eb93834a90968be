/*
 * Drives the tool's link to one device through a Modbus wrapper, over USB or Ethernet as the
 * settings manager selects. Construction loads the tool history, the address definition file and
 * the DRegister resource dictionary, whose keys GetID turns into register IDs. Connect then builds
 * the wrapper, authenticates with Collate and reads the version, serial and settings. Every
 * register read and write and all UDP search work run under one static lock shared by all
 * instances, as is the static receive socket whose callback raises DeviceFoundHandler. Firmware
 * update reconnects without authentication and streams decoded S-records, splitting them at
 * 32768-byte block boundaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.CommunicationManager.Modbus;
using Welbetor.VZeroSettings.Managers.ScreenManager;
using Welbetor.VZeroSettings.Managers.SettingsManager;
using AppConst = Welbetor.VZeroSettings.Commons.Const;

namespace Welbetor.VZeroSettings.Managers.CommunicationManager
{
    public class CommunicationManager : IDisposable
    {
        /// <summary>
        /// Signature of the static DeviceFoundHandler; UDPCallBack invokes it with a null sender
        /// and the raw bytes of the reply.
        /// </summary>
        public delegate void DeviceFound( object sender, DeviceFoundEventArgs e );

        public class Const
        {
            /// <summary>
            /// The ASCII bytes of this text are broadcast as the search message, and UDPCallBack
            /// ignores any received datagram equal to them.
            /// </summary>
            public static string SEND_CODE = "VZero";

            /// <summary>
            /// Relative URI of the resource dictionary loaded into IDs; GetID reads its string
            /// values by key.
            /// </summary>
            public const string DRegister = "/Managers/CommunicationManager/DRegister.xaml";

            public class ConnectionMethod
            {
                public const string USB = "USB";
                public const string Ether = "Ethernet";
            }

            public class Value
            {
                public class Calibration
                {
                    public const int FactoryReset = -2345;
                }

                public class TestMode
                {
                    public const int User = 3456;
                    public const int Factory = 5678;
                }
            }

            public class FirmwareUpdate
            {
                /// <summary>
                /// 32768 is 2^15, which matches the right shift by 15 that UpdateFirmWare uses to
                /// get a record's block number and the mask BlockSize - 1 that gives the record's
                /// offset inside that block.
                /// </summary>
                public const int BlockSize = 32768;

                /// <summary>
                /// Command texts sent through WriteCommand: STA by StandbyFirmwareUpdateMode, NEW
                /// by ChangeBlock, END by FinishFirmwareUpdateData and RST by ResetDevice.
                /// </summary>
                public class Request
                {
                    public const string Standby = "STA";
                    public const string NewBlock = "NEW";
                    public const string EndData = "END";
                    public const string WatchDog = "RST";
                }
            }

            public class Default
            {
                public class ToolHistory
                {
                    /// <summary>
                    /// Initialize and UpdateHistory read and write this file in Util.GetTempPath().
                    /// </summary>
                    public const string FileName = "ToolHistory.yvch";
                }

                public class AddressDefinition
                {
                    /// <summary>
                    /// Initialize loads this file from the directory of the entry assembly.
                    /// </summary>
                    public const string FileName = "Address.yvas";
                }
            }
        }
        #region private

        /// <summary>
        /// Modbusラッパー
        /// </summary>
        private Wrapper mWrapper;

        /// <summary>
        /// Modbus受信用UDPソケット
        /// </summary>
        private static UdpClient UDPRecvClient;

        #endregion

        /// <summary>
        /// ファームウェアバージョン
        /// </summary>
        public string FirmwareVersion { get; private set; } = "Rx.xx.xx";

        /// <summary>
        /// This handler is static, so a subscriber set through any instance receives every device
        /// reply; it is invoked while mLock is held.
        /// </summary>
        public static DeviceFound DeviceFoundHandler;
        /// <summary>
        /// Static lock shared by all instances. It serialises register reads and writes, the search
        /// broadcast, the receive callback and the closing of the receive socket.
        /// </summary>
        private static object mLock = new object();

        /// <summary>
        /// All file and resource loading runs synchronously here, on the thread that creates the
        /// manager.
        /// </summary>
        public CommunicationManager()
        {
            Initialize();
        }

        /// <summary>
        /// リソースディレクトリ
        /// </summary>
        private System.Windows.ResourceDictionary IDs { get; set; }

        /// <summary>
        /// 接続処理中かどうか
        /// </summary>
        private bool IsConnecting { get; set; }

        /// <summary>
        /// ツール操作の履歴
        /// </summary>
        public ToolHistory ToolHistory { get; private set; }

        /// <summary>
        /// IPアドレス
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// TCPポート
        /// </summary>
        public int TcpPort { get; set; }

        /// <summary>
        /// ボーレート
        /// </summary>
        public int BaudRate { get; set; }

        /// <summary>
        /// パリティ
        /// </summary>
        public string Parity { get; set; }

        /// <summary>
        /// ストップビット
        /// </summary>
        public double StopBits { get; set; }

        /// <summary>
        /// 文字長
        /// </summary>
        public int DataLength { get; set; }

        /// <summary>
        /// アドレス定義
        /// </summary>
        public AddressDefinition AddressDefinition { get; private set; }

        /// <summary>
        /// 接続失敗の理由
        /// </summary>
        public string ConnectionFailedReason { get; set; }
        #region 初期化処理

        /// <summary>
        /// 初期化処理
        /// </summary>
        private void Initialize()
        {
            //ツール操作の履歴初期化
            var path = Path.Combine( Util.GetTempPath(), Const.Default.ToolHistory.FileName );
            // A missing or unreadable history file is replaced by a default ToolHistory, which is
            // saved at once so the next start can load it.
            if ( ToolHistory.TryLoad( path, out ToolHistory history ) )
            {
                ToolHistory = history;
            }
            else
            {
                ToolHistory = new ToolHistory();
                ToolHistory.TrySave( path );
            }

            // 最後に接続していた情報
            IP = this.ToolHistory.LastConnection.Ether.IP;
            // These copies only seed the public properties; Connect and UpdateHistory take their
            // values from the settings manager, not from these properties.
            TcpPort = this.ToolHistory.LastConnection.Ether.TcpPort;
            BaudRate = this.ToolHistory.LastConnection.USB.BaudRate;
            Parity = this.ToolHistory.LastConnection.USB.Parity;
            StopBits = this.ToolHistory.LastConnection.USB.StopBits;
            DataLength = this.ToolHistory.LastConnection.USB.DataLength;

            //アドレス定義初期化
            AddressDefinition address = null;
            // The address file sits beside the executable, not in the temp folder. When TryLoad
            // fails, AddressDefinition stays null.
            path = Path.Combine( Path.GetDirectoryName( Assembly.GetEntryAssembly().Location ), Const.Default.AddressDefinition.FileName );
            if ( AddressDefinition.TryLoad( path, out address ) )
            {
                this.AddressDefinition = address;
            }

            //リソースディレクトリ初期化
            try
            {
                // A failure while setting Source is swallowed and leaves IDs without entries, so
                // GetID then returns null for every key.
                IDs = new System.Windows.ResourceDictionary();
                IDs.Source = new Uri( Const.DRegister, UriKind.Relative );
            }
            catch( Exception )
            {

            }

            // Validation runs after loading, and an invalid file is dropped as a whole rather than
            // item by item.
            if ( !this.ValidateAddress() )
            {
                this.AddressDefinition = null;
            }
        }

        /// <summary>
        /// アドレス定義のチェック
        /// </summary>
        private bool ValidateAddress()
        {
            // Returns true when no definition is loaded or its item list is empty. Otherwise every
            // entry must be an Item with one of the nine type names below, and with start and end
            // addresses inside 0–65535. The first failing entry returns false, e.g. a StartAddress
            // of 70000 or a DataType of "Boolean".
            bool ret = true;

            if ( this.AddressDefinition != null )
            {
                foreach ( var item in this.AddressDefinition.Items )
                {
                    if ( item is Item )
                    {
                        var i = item as Item;

                        switch ( i.DataType )
                        {
                            case "Byte":
                            case "UInt16":
                            case "UInt32":
                            case "SByte":
                            case "Int16":
                            case "Int32":
                            case "Single":
                            case "Double":
                            case "String":
                                {
                                    int startAddr = i.StartAddress;
                                    // 0–65535 is the 16-bit register address range. The start and
                                    // end addresses are each checked on their own and are not
                                    // compared with each other.
                                    if ( startAddr < 0 || 65535 < startAddr )
                                    {
                                        return false;
                                    }

                                    int endAddr = i.EndAddress;
                                    if ( endAddr < 0 || 65535 < endAddr )
                                    {
                                        return false;
                                    }

                                    break;
                                }

                            default:
                                {
                                    ret = false;
                                    return false;
                                }
                        }                        
                    }
                    else
                    {
                        ret = false;
                        return false;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Register情報を取得
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private int GetRegister( string id )
        {
            // Gives the item's StartAddress, or -1 when GetItem finds no entry for the id;
            // AddressDefinition must be non-null here.
            int ret = -1;

            var item = this.AddressDefinition.GetItem( id );
            if ( item != null )
            {
                ret = item.StartAddress;
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// チェックサムを算出する
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
		private int GetChecksum( string data )
		{
            int sum = 0;

            // The input must hold an even number of hex digits, since characters are read in
            // pairs, one byte per pair; an odd length throws.
            for ( int index = 0; index < data.Length; index += 2 )
            {
                // Each pair of hex characters forms one byte, high nibble first; e.g. "1f" gives
                // 0x1f = 31. Upper-case and lower-case digits both parse.
                int dec = Convert.ToInt32( data[index].ToString(), 16 ) << 4 | Convert.ToInt32( data[index + 1].ToString(), 16 );
                sum += dec;
            }

            // This is the low byte of the ones' complement of the byte sum, as an S-record
            // checksum; e.g. bytes 0x01 and 0x02 sum to 3, and the checksum is 0xfc.
            return ~sum & 0xFF;
        }

        #region 管理機能

        /// <summary>
        /// ダイレクツd-broadcast address　を取得する
        /// </summary>
        /// <returns></returns>
        private List<IPAddress> GetDirectedBroadcastAddress()
        {
            // Collects one directed broadcast address for each IPv4 unicast address on every
            // interface that is up and is neither loopback nor tunnel. An interface with two IPv4
            // addresses adds two entries, and IPv6 addresses are skipped. The list can be empty,
            // and BroadcastSearchMessage then sends nothing.
            List<IPAddress> addresses = new List<IPAddress> ();

            foreach ( var networkInterface in NetworkInterface.GetAllNetworkInterfaces() )
            {
                if ( (networkInterface.OperationalStatus == OperationalStatus.Up) && (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback) && (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel) )
                {
                    IPInterfaceProperties properties = networkInterface.GetIPProperties();

                    if ( properties != null )
                    {
                        foreach ( var unicast in properties.UnicastAddresses )
                        {
                            if ( unicast.Address.AddressFamily == AddressFamily.InterNetwork )
                            {
                                byte[] broadcastAddr = CreateBroadcastIPV4Addr( unicast.Address.ToString(), unicast.IPv4Mask.ToString() );

                                addresses.Add( new IPAddress( broadcastAddr) );
                            }
                        }
                    }
                }
            }

            return addresses;
        }

        private byte[] CreateBroadcastIPV4Addr(string ip, string mask)
        {
            byte[] ret = new byte[ 4 ];

            var ips = ip.Split( '.' );
            if ( ips != null && ips.Length == 4 )
            {
                var masks = mask.Split( '.' );

                for ( int index = 0; index < 4; ++index )
                {
                    // ~ promotes the byte to int, and the cast back to byte keeps only the low
                    // eight bits. A mask octet of 0 gives ~0 = -1, so the octet becomes 255; a
                    // mask octet of 255 leaves the ip octet unchanged.
                    ret[index] = (byte) (byte.Parse( ips[index] ) | ~byte.Parse( masks[index] ));
                }
            }

            return ret;
        }

        /// <summary>
        /// デバイス発見時に実行
        /// </summary>
        /// <param name="ar"></param>
        private static void UDPCallBack( IAsyncResult ar )
        {
            // The whole callback holds mLock, so StopSearchResultReceiving or Dispose cannot close
            // the static socket and set it to null between the null check and EndReceive. If the
            // socket was closed first, the null check ends the loop without starting another
            // receive.
            lock ( mLock )
            {
                if ( UDPRecvClient == null )
                {
                    return;
                }
                try
                {
                    IPEndPoint remoteEP = new IPEndPoint( IPAddress.Any, 0 );
                    // EndReceive fills remoteEP with the sender's endpoint, but only the payload
                    // is passed on.
                    byte[] recvBuffer = UDPRecvClient.EndReceive( ar, ref remoteEP );
                    byte[] sendBuffer = Encoding.ASCII.GetBytes( Const.SEND_CODE );

                    // A datagram equal to the search code is skipped, and receiving resumes. The
                    // search broadcast itself is one such datagram, because it is sent to the port
                    // this socket listens on.
                    if ( recvBuffer.SequenceEqual( sendBuffer ) )
                    {
                        UDPRecvClient.BeginReceive( UDPCallBack, null );
                        return;
                    }

                    var eventArgs = new DeviceFoundEventArgs();
                    eventArgs.DataArray = recvBuffer;

                    // Handlers run on the callback's thread with mLock held, and the next receive
                    // starts only after they return.
                    DeviceFoundHandler?.Invoke( null, eventArgs );

                    // 待ち受け開始
                    UDPRecvClient.BeginReceive( UDPCallBack, null );
                }
                catch ( ObjectDisposedException )
                {
                }
                catch ( Exception error )
                {
                    MessageBox.Show( error.Message );
                }
            }

        }

        /// <summary>
        /// Called only after a fully successful Connect. It records the tool version and the
        /// connection type, plus only the field for the method in use: the IP for Ethernet,
        /// otherwise the device name as Com. It then saves the history to the temp file.
        /// </summary>
        private void UpdateHistory()
        {
            var path = Path.Combine( Util.GetTempPath(), Const.Default.ToolHistory.FileName );
            var settingsManager = Framework.Instance.SettingsManager;
            var connectionMethod = settingsManager.ConnectionMethod;

            this.ToolHistory.ToolHistoryGeneral.ToolVersion = AppConst.APP_VERSION;
            this.ToolHistory.LastConnection.Type = connectionMethod;

            if ( connectionMethod == AppConst.ConnectionMethodEther )
            {
                this.ToolHistory.LastConnection.Ether.IP = settingsManager.IP;
            }
            else
            {
                this.ToolHistory.LastConnection.USB.Com = settingsManager.DeviceName;
            }

            this.ToolHistory.TrySave( path );
        }

        /// <summary>
        /// ID、もしくはアドレスを取得
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
		public string GetID( string key )
        {
			// Returns null when the key is absent or its value is not a string. The value is the
			// register ID that is handed to the wrapper and to AddressDefinition.GetItem.
			return this.IDs[key] as string;
        }
        
        /// <summary>
        /// 接続中断
        /// </summary>
        public static void ConnectionCancel()
        {
        }
        
        /// <summary>
        /// 接続を中止
        /// </summary>
        private void PostCancelInProgress()
        {
            //呼び出しを止める為にトークンを更新し、次の呼び出しが来ないようにする
            ScreenManager.ScreenManager.SetCancelFlag( true );

            //現在の呼び出しまでは進める為に処理実施中か判断する
            while ( this.IsConnecting )
            {
                // Polls every 100 ms until Connect clears IsConnecting after the wrapper's connect
                // call returns, so the dialog is removed only once that call has finished.
                Thread.Sleep( 100 );
            }

            //ダイアログ削除
            ScreenManager.ScreenManager.AbortProgressDialog();
        }

        #endregion

        #region 共通機能

        /// <summary>
        /// カレントの通信設定にしたがって接続処理を行う
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            // Returns true only when all of these succeed: the link opens, authentication passes,
            // the last connected time and the serial are read, GetAndChangeFlag reports false, and
            // the bulk settings read succeeds with no unusable F unit found.
            bool ret = false;
            // Cleared first so that a reason left from an earlier attempt is not shown. Only
            // Collate sets it, and only on a password mismatch.
            this.ConnectionFailedReason = String.Empty;

            try
            {
                // PostCancelInProgress is the dialog's cancel callback. The finally block closes
                // the dialog on every path, including the early returns.
                ScreenManager.ScreenManager.ShowProgressDialog( false, (string) Framework.GetResource( "ConnectDialog.Connecting" ), PostCancelInProgress, ScreenManager.ScreenManager.CancelButtonMode.ShowAll );

                //通信開始
                SettingsManager.SettingsManager settingsManager = Framework.Instance.SettingsManager;
                // The USB retry and timeout values apply unless the connection method equals the
                // Ethernet constant.
                ComRecoverySetting comRecoverySetting = settingsManager.ToolSettings.ComRecoverySettings.USB;

                if ( settingsManager.ConnectionMethod.Equals( AppConst.ConnectionMethodEther ) )
                {
                    comRecoverySetting = settingsManager.ToolSettings.ComRecoverySettings.Ether;
                }

                // Each call builds a new wrapper with the chosen timeout and retry count and
                // replaces any earlier one.
                this.mWrapper = new Wrapper( settingsManager.ConnectionMethod, comRecoverySetting.Timeout, comRecoverySetting.Retry );

                // IsConnecting tells PostCancelInProgress to wait until the wrapper connect call
                // returns, before it closes the dialog.
                this.IsConnecting = true;
                ret = mWrapper.Connect();
                this.IsConnecting = false;

                //認証
                ret = ret && this.Collate( settingsManager.UserID, settingsManager.Password );

                if ( ret )
                {
                    // バージョンを取得して保存する
                    ret = this.GetVersion( out string version );
                    // A failed version read leaves FirmwareVersion as it was and does not end the
                    // connect, because the next step overwrites ret.
                    if ( ret )
                    {
                        this.FirmwareVersion = version;
                    }

                    //最終接続日時を取得する
                    ret = settingsManager.GetLastConnectedTime();
                    if ( !ret )
                    {
                        return false;
                    }

                    ret = settingsManager.GetSerial();
                    if ( !ret )
                    {
                        return false;
                    }

                    //キャンセルされていた場合は強制的に終了
                    if ( ScreenManager.ScreenManager.GetAndChangeFlag() )
                    {
                        return false;
                    }

                    //パラメータ一括取得
                    ScreenManager.ScreenManager.UpdateProgressDialog( 100, (string) Framework.GetResource( "ConnectDialog.ParameterGetting" ) );

                    ret = settingsManager.GetSettings();

                    // Even after the settings are read, a device whose settings contain an F unit
                    // is refused when Framework.CanUseFUnit is false. The error is shown here, and
                    // the history is not updated.
                    if ( !Framework.Instance.CanUseFUnit() && SettingsManager.SettingsManager.IsContainFUnit( Framework.Instance.SettingsManager.DeviceSettings ) )
                    {
                        Util.ShowError( Framework.GetString( "Common.Message.InvalidUnitType" ) );
                        ret = false;
                    }
                }
            }
            catch ( Exception ex )
            {
                // Any exception shows its message in a dialog and gives false;
                // ConnectionFailedReason stays empty on this path.
                ScreenManager.ScreenManager.ShowMessageDialog( MessageBoxButton.OK, ex.Message, MessageBoxImage.Error );

                ret = false;
            }
            finally
            {
                ScreenManager.ScreenManager.AbortProgressDialog();
            }

            // The history is written only here, so the early returns inside try skip it.
            if ( ret )
            {
                // 通信に成功したら履歴を作成
                UpdateHistory();
            }

            return ret;
        }

        /// <summary>
        /// ファームウェアアップデート開始のための接続処理を行う
        /// </summary>
        /// <returns></returns>
        public bool FirmupdateConnect()
        {
            // Opens the wrapper the same way as Connect, but with no dialog, no authentication and
            // no reads. UpdateFirmWare uses it to reconnect after switching the device into update
            // mode.
            bool ret = false;

            try
            {
                //通信開始
                SettingsManager.SettingsManager settingsManager = Framework.Instance.SettingsManager;
                ComRecoverySetting comRecoverySetting = settingsManager.ToolSettings.ComRecoverySettings.USB;

                if ( settingsManager.ConnectionMethod.Equals( AppConst.ConnectionMethodEther ) )
                {
                    comRecoverySetting = settingsManager.ToolSettings.ComRecoverySettings.Ether;
                }

                this.mWrapper = new Wrapper( settingsManager.ConnectionMethod, comRecoverySetting.Timeout, comRecoverySetting.Retry );

                ret = mWrapper.Connect();
            }
            catch ( Exception ex )
            {
                ScreenManager.ScreenManager.ShowMessageDialog( MessageBoxButton.OK, ex.Message, MessageBoxImage.Error );

                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 切断
        /// </summary>
        /// <param name="isSimplyDisconnect">:true 順序処理無し　false 順序処理あり</param>
        /// <returns></returns>
        public bool Disconnect( bool isSimplyDisconnect = false )
        {
            // Returns false when no wrapper exists, otherwise the wrapper's result. The wrapper is
            // dropped in either case, so register calls return false until the next connect.
            bool ret = false;

            if ( this.mWrapper != null )
            {
                ret = this.mWrapper.Disconnect( isSimplyDisconnect );

                this.mWrapper = null;
            }

            // DisconnectedEvent is raised on every call, even when nothing was connected, with
            // null event args.
            DisconnectedEvent?.Invoke( this, null );

            return ret;
        }
        public event EventHandler DisconnectedEvent;

        /// <summary>
        /// 認証
        /// </summary>
        /// <returns></returns>
        public bool Collate(string userID, string password)
        {
			// Writes the user ID and then the password as ASCII bytes to their registers, then
			// reads the result register, parsed by its DataType. Each step must succeed before the
			// next one runs. Any exception, such as a failed item lookup or a parsed result that
			// is not a byte, gives false.
			bool ret = false;

            try
            {
                //ユーザーID
                var itemCUID = this.AddressDefinition.GetItem( this.GetID( "Collate.UserID" ) );
                var itemCPWD = this.AddressDefinition.GetItem( this.GetID( "Collate.Password" ) );
                int addrCUID = itemCUID.StartAddress;
                int addrCPWD = itemCPWD.EndAddress;

                List<byte> dataCUID = new List<byte>( Encoding.ASCII.GetBytes( userID ) );
                List<byte> dataCPWD = new List<byte>( Encoding.ASCII.GetBytes( password ) );

                ret = this.WriteRegister( this.GetID( "Collate.UserID" ), dataCUID );
                if ( !ret )
                {
                    return false;
                }
                
                ret = this.WriteRegister( this.GetID( "Collate.Password" ), dataCPWD );
                if ( !ret )
                {
                    return false;
                }

                // ユーザーIDとパスワードの認証処理
                ret = this.ReadAndParseRegister( this.GetID( "Collate.Result" ), out object outData );
                if ( !ret )
                {
                    return false;
                }
                // Any result other than the byte value 17 is reported as an incorrect password
                // through ConnectionFailedReason.
                if ( (byte) outData != 17 )
                {
                    this.ConnectionFailedReason = Framework.GetString( "Common.Message.IncorrectPassword" );
                    return false;
                }

                // Ethernet sessions also write 0x00 0x01 to the EthernetConnected register, and
                // that write's result becomes Collate's result.
                if ( Framework.Instance.SettingsManager.ConnectionMethod.Equals( AppConst.ConnectionMethodEther ) )
                {
                    ret = this.WriteRegister( this.GetID( "Collate.EthernetConnected" ), new List<byte>() { 0x00, 0x01 } );
                }
            }
            catch ( Exception )
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// ファームウェアバージョンを取得する
        /// </summary>
        /// <param name="version">バージョン</param>
		/// <returns>Result</returns>
		public bool GetVersion( out string version )
        {
            // Reads the FirmVersion block as ASCII and trims the trailing NUL padding; e.g. the
            // bytes of "1.2" followed by two zero bytes give "1.2". version is null on failure.
            var data = new List<byte>();

            bool ret = this.ReadRegister( this.GetID( "DeviceManagement.FirmVersion" ), out data );
            if ( ret )
            {
                version = Encoding.ASCII.GetString( data.ToArray() );
                version = version.TrimEnd( '\0' );
            }
            else
            {
                version = null;
            }

            return ret;
        }


        /// <summary>
        /// レジスタ情報（１ブロック(2-最大125バイト)分)を読み出し
        /// </summary>
        /// <param name="id">アドレス</param>
        /// <param name="data">読み込んだデータ</param>
        /// <returns>成功：true / 失敗：false</returns>
        public bool ReadRegister( string id, out List<byte> data )
        {
            // Single-block read under mLock. A null wrapper throws inside the try block, so that
            // case returns false like any other failure.
            bool ret = false;

            data = null;

            lock ( mLock )
            {
                try
                {
                    ret = mWrapper.ReadHoldingRegister( id, out data );
                }
                catch ( Exception )
                {
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// レジスタ情報（w * nブロック(2-50バイト) * アドレス数）を読み出し
        /// </summary>
        /// <param name="id"></param>
        /// <param name="byteLength">読み込んだバイト数</param>
        /// <param name="data">読み込んだデータ</param>
        /// <returns>Result</returns>
		public bool ReadRegister( string id, int byteLength, out List<byte> data )
        {
            // The null-conditional call makes ret null when no wrapper exists, and that null is
            // turned into false below. byteLength is passed to the wrapper unchanged.
            bool? ret = false;

            lock ( mLock )
            {
                data = null;

                try
                {
                    ret = mWrapper?.ReadHoldingRegister( id, byteLength, out data );
                }
                catch ( Exception )
                {
                    ret = false;
                }
            }

            if( ret == null)
            {
                return false;
            }

            return (bool)ret;
        }

        /// <summary>
        /// レジスタ情報（１ブロック(2-最大rバイト)分)を書き込み
        /// </summary>
        /// <param name="id">アドレス</param>
        /// <param name="data">書き込むデータ</param>
        /// <returns>成功：true / 失敗：false</returns>
        public bool WriteRegister( string id, List<byte> data )
        {
            // Follows the same pattern as ReadRegister: the call is serialised on mLock, and both
            // an exception and a missing wrapper give false.
            bool ret = false;

            lock ( mLock )
            {
                try
                {
                    ret = mWrapper.WriteHoldingRegister( id, data );
                }
                catch ( Exception )
                {
                    ret = false;
                }
            }

            return ret;
        }

        
        /// <summary>
        /// パース済のレジスタ情報を書き込み
        /// </summary>
        /// <param name="id"></param>
        /// <param name="src"></param>
        /// <returns></returns>
		public bool ParseAndWriteRegister( string id, object src )
        {
            // Byte and sbyte values are widened to a 2-byte short, shorts and ushorts stay at 2
            // bytes and ints at 4, matching one or two 16-bit registers. Any other type, including
            // null, returns false without writing. E.g. (byte)5 becomes {05, 00} from BitConverter
            // on a little-endian machine, reversed to {00, 05} when Util.IsBigEndianData is set.
            byte[] bytes = null;

            if ( src is byte )
            {
                bytes = BitConverter.GetBytes( (short) (byte) src );
            }
            else if ( src is SByte )
            {
                bytes = BitConverter.GetBytes( (short) (SByte) src );
            }
            else if ( src is short )
            {
                bytes = BitConverter.GetBytes( (short) src );
            }
            else if ( src is ushort )
            {
                bytes = BitConverter.GetBytes( (ushort) src );
            }
            else if ( src is int )
            {
                bytes = BitConverter.GetBytes( (int) src );
            }
            else if ( src is UInt32 )
            {
                bytes = BitConverter.GetBytes( (UInt32) src );
            }
            else
            {
                return false;
            }

            if ( Util.IsBigEndianData )
            {
                Array.Reverse( bytes );
            }

            return this.WriteRegister( id, new List<byte>( bytes ) );
        }

        /// <summary>
        /// パース済のレジスタ情報を取得
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool ReadAndParseRegister( string id, out object value )
        {
            // Reads one block, then converts the raw bytes with Util.ParseByTypename, using the
            // DataType that the address definition gives for the same id. value stays null after a
            // failed read.
            value = null;
            if ( !this.ReadRegister( id, out List<byte> data ) )
            {
                return false;
            }

            var item = this.AddressDefinition.GetItem( id );
            value = Util.ParseByTypename( item.DataType, data.ToArray() );

            return true;
        }

        /// <summary>
        /// UnixTime を書き込む
        /// </summary>
        /// <param name="highId"></param>
        /// <param name="lowId"></param>
        /// <param name="datetime"></param>
        /// <returns></returns>
		public bool WriteUnixTime( string highId, string lowId, DateTime datetime )
        {
            // Util splits the Int64 from ConvertToUnixTimeValue into a high and a low byte array.
            // Each is reversed when Util.IsBigEndianData is set and written to its own register.
            // The low half is written only if the high write succeeds.
            byte[] highBytes = null;
            byte[] lowBytes = null;

            //UNIX TIME取得
            Int64 ut = Util.ConvertToUnixTimeValue( datetime );
            Util.SplitInt64To2ByteArray( ut, out highBytes, out lowBytes );

            if ( Util.IsBigEndianData )
            {
                Array.Reverse( highBytes );
                Array.Reverse( lowBytes );
            }

            return
                (
                    this.WriteRegister( highId, new List<byte>( highBytes ) ) &&
                    this.WriteRegister( lowId, new List<byte>( lowBytes ) )
                );
        }

        /// <summary>
        /// UnixTime を読み込む
        /// </summary>
        /// <param name="highId"></param>
        /// <param name="lowId"></param>
        /// <param name="datetime"></param>
        /// <returns></returns>
		public bool ReadUnixTime( string highId, string lowId, out DateTime datetime )
        {
            // datetime defaults to the current local time and keeps that value when either read
            // fails. The high half is read first, then both arrays get the same byte-order step as
            // in WriteUnixTime before they are joined.
            datetime = DateTime.Now;
            if ( !this.ReadRegister( highId, out List<byte> highData ) )
            {
                return false;
            }

            if ( !this.ReadRegister( lowId, out List<byte> lowData ) )
            {
                return false;
            }

            byte[] highBytes = highData.ToArray();
            byte[] lowBytes = lowData.ToArray();

            if ( Util.IsBigEndianData )
            {
                Array.Reverse( highBytes );
                Array.Reverse( lowBytes );
            }

            Int64 ut = Util.Combine2ByteArrayToInt64( highBytes, lowBytes );
            datetime = Util.ConvertFromUnixTimeValue( ut );

            return true;
        }

        /// <summary>
        /// Venus Zero タグを取得する
        /// </summary> 
        /// <param name="tag"></param>
		/// <returns>Result</returns>
		public bool GetVenusZeroTag( out string tag )
        {
            tag = string.Empty;
            // The tag is decoded as UTF-16 little-endian (Encoding.Unicode), two bytes per
            // character, unlike the ASCII version and credentials. tag stays empty after a failed
            // read.
            bool ret = this.ReadRegister( this.GetID( "Settings.Communication.VZTag" ), out List<byte> data );
            if ( ret )
            {
                tag = Encoding.Unicode.GetString( data.ToArray() );
            }

            if ( tag == null )
            {
                tag = string.Empty;
            }

            return ret;
        }

        #endregion

        #region ファイルアップデート系
        public bool GotoFirmwareUpdateMode()
        {
            // The code is sent as two bytes, high byte first. unchecked is needed because casting
            // a negative constant to byte is otherwise a compile-time error.
            const int code = -9999;
            var data = new List<byte>() { unchecked((byte) (code >> 8)), unchecked((byte) (code)) };
            var addr = this.GetID( "DeviceManagement.Update.FirmwareUpdateMode" );

            // After this write the method sleeps for RestartDelay times AppConst.MS_TO_S and
            // returns true, so UpdateFirmWare always goes on to disconnect and reconnect.
            this.mWrapper.WriteHoldingRegister( addr, data );

            //本体がリセットするの待つ
            System.Threading.Thread.Sleep( Framework.Instance.SettingsManager.ToolSettings.Tuning.RestartDelay * AppConst.MS_TO_S );

            return true;
            
        }

        /// <summary>
        /// 待機要求を送信
        /// </summary>
        /// <returns>成功：true 失敗：false</returns>
        public bool StandbyFirmwareUpdateMode()
        {
            // Tries once, then up to Retry more times, sleeping Timeout ms before each retry; with
            // the defaults of 3 and 500 that is at most four sends and 1500 ms of waiting. The
            // settings set follows the wrapper's own connection type, not the settings manager.
            var recovery = Framework.Instance.SettingsManager.ToolSettings.ComRecoverySettings;
            var setting = this.mWrapper.IsEthernetConnection ? recovery.Ether : recovery.USB;


            int cnt = setting.Retry;
            bool ret = this.mWrapper.WriteCommand( Const.FirmwareUpdate.Request.Standby );

            while ( !ret && cnt > 0 )
            {
                Thread.Sleep( setting.Timeout );

                ret = this.mWrapper.WriteCommand( Const.FirmwareUpdate.Request.Standby );
                cnt--;
            }

            return ret;
        }
        /// <summary>
        /// データ終了を送信
        /// </summary>
        /// <returns>成功：true / 失敗：false</returns>
        public bool FinishFirmwareUpdateData()
        {
            return this.mWrapper.WriteCommand( Const.FirmwareUpdate.Request.EndData );
        }
        /// <summary>
        /// ブロックの変更を送信
        /// </summary>
        /// <returns>成功：true / 失敗：false</returns>
        public bool ChangeBlock()
        {
            // Uses the same retry loop as StandbyFirmwareUpdateMode, sending the new-block
            // request. UpdateFirmWare calls it whenever a record's block number differs from the
            // previous one, and once more for a split record left over at the end.
            var recovery = Framework.Instance.SettingsManager.ToolSettings.ComRecoverySettings;
            var setting = this.mWrapper.IsEthernetConnection ? recovery.Ether : recovery.USB;


            int cnt = setting.Retry;
            bool ret = this.mWrapper.WriteCommand( Const.FirmwareUpdate.Request.NewBlock );

            while ( !ret && cnt > 0 )
            {
                Thread.Sleep( setting.Timeout );

                ret = this.mWrapper.WriteCommand( Const.FirmwareUpdate.Request.NewBlock );
                cnt--;
            }

            return ret;
        }
        /// <summary>
        /// ファームウェアを送信
        /// </summary>
        /// <param name="data">ファームウェアデータ</param>
        /// <returns>成功：true / 失敗：false</returns>
        public bool SendFirmwareData( string data)
        {
            // Trim removes the "\r" that UpdateFirmWare appends to each decoded line, along with
            // any other surrounding whitespace, before the record is written.
            return this.mWrapper.WriteCommand( data.Trim() );
        }
        /// <summary>
        /// ウォッチドッグ切り替えを送信
        /// </summary>
        /// <returns>成功：true / 失敗：false</returns>
        public bool ResetDevice()
        {
            // UpdateFirmWare sends this after the end-of-data request and the reset delay, and
            // then disconnects.
            return this.mWrapper.WriteCommand( Const.FirmwareUpdate.Request.WatchDog );
        }

        /// <summary>
        /// ファームウェアアップデートを行う
        /// </summary>
        /// <param name="path">Path to the file</param>
        /// <returns>成功：true / 失敗：false</returns>
        public bool UpdateFirmWare( string path )
        {
            // Steps: show a progress dialog with no cancel, switch the device into update mode,
            // drop and reopen the link without authentication, and request standby. Then send
            // every S1, S2 or S3 record, grouped into 32768-byte blocks that ChangeBlock
            // announces, and finally send end of data, wait, reset and disconnect. Any failed step
            // returns false at once.
            string progressMsg = Framework.GetString( "UpdateFirmControl.Message.Progress" );
            string message = string.Format( progressMsg, 0 );

            // ダイアログを出す
            ScreenManager.ScreenManager.ShowProgressDialog( true, message, null, ScreenManager.ScreenManager.CancelButtonMode.HideAll );
            if( !this.GotoFirmwareUpdateMode() )
            {
                return false;
            }

            // A simple disconnect on the wrapper keeps mWrapper set; FirmupdateConnect replaces it
            // with a new wrapper right after.
            this.mWrapper?.Disconnect( true );
            if ( !this.FirmupdateConnect() )
            {
                return false;
            }

            if ( !StandbyFirmwareUpdateMode() )
            {
                return false;
            }

            // blockNum starts at -1, so the first record always counts as a new block. byteCount
            // is the number of data bytes used in the current block, countFieldLength is the width
            // of the S-record count field, and rate is the next progress percentage to report.
            int blockNum = -1;
            int byteCount = 0;
            int countFieldLength = 2;
            int rate = 10;

            string str = "";

            //開く、ストリームとして読む、終わったら閉じる
            using ( StreamReader sr = new StreamReader( path ) )
            {
                str = sr.ReadToEnd();
                sr.Close();
            }
            //文字列型配列として与えて[\n]区切りで行単位に分割 
            var texts = new List<string>( str.Replace( "\r\n", "\n" ).Split( '\n' ) );
            string text = string.Empty;
            int count = 0;

            foreach ( var line in texts )
            {
                count++;

                //空行はなにもしない
                if ( string.IsNullOrEmpty( line ) )
                {
                    continue;
                }

                //複合化する
                string plaintext;
                try
                {
                    // Each line is passed through Encrypt.DecStr twice, and any exception from it
                    // ends the update with false.
                    plaintext = Encrypt.DecStr( line );
                    plaintext = Encrypt.DecStr( plaintext );
                    plaintext = plaintext + "\r";
                }
                catch
                {
                    return false;
                }

                // Decoded lines that do not start with 'S' are skipped but still count toward
                // progress.
                if ( string.IsNullOrEmpty( plaintext ) || plaintext[0] != 'S' )
                {
                    continue;
                }

                byte addressLength;
                // The second character sets the address width in hex digits: S1 has 4, S2 has 6
                // and S3 has 8. Other record types, such as S0, S5 and S7–S9, fall through to
                // default and are not sent.
                switch ( plaintext[1] )
                {
                    case '1':
                        {
                            addressLength = 4;
                            break;
                        }
                    case '2':
                        {
                            addressLength = 6;
                            break;
                        }
                    case '3':
                        {
                            addressLength = 8;
                            break;
                        }
                    default:
                        {
                            //処理不要
                            continue;
                        }
                }

                // The address starts at index 4, after "S", the type digit and the two count
                // digits, and is built from hex one nibble at a time; e.g. the S1 address "8010"
                // gives 0x8010 = 32784.
                string recordAddressStr = plaintext.Substring( 4, addressLength );
                int recordAddress = 0;

                foreach ( char c in recordAddressStr )
                {
                    recordAddress <<= 4;
                    recordAddress += Convert.ToInt32( c.ToString(), 16 );
                }

                // Shifting by 15 divides by the 32768 block size, so 0x8010 falls in block 1 at
                // offset 0x10.
                int nowBlock = recordAddress >> 0xf;

                // The two hex digits at index 2 give the record's byte count, which covers the
                // address, data and checksum bytes.
                string numberOfBytesStr = plaintext.Substring( 2, countFieldLength );
                int numberOfBytes = 0;

                foreach ( var s in numberOfBytesStr )
                {
                    numberOfBytes <<= 4;
                    numberOfBytes += Convert.ToInt32( s.ToString(), 16 );
                }

                // Subtracting the address bytes and one checksum byte leaves the data bytes; e.g.
                // an S1 count of 0x13 = 19 minus (4 + 2) / 2 = 3 gives 16. For S3 the amount
                // subtracted is 5.
                numberOfBytes = numberOfBytes - (addressLength + 2) / 2;

                //ブロックが切り替わるタイミングで送信
                if ( !blockNum.Equals( nowBlock ) )
                {
                    // On a block change the new block is announced first, then any held tail of a
                    // record split at the previous boundary is sent, and then this record is sent
                    // whole.
                    if ( !this.ChangeBlock() )
                    {
                        return false;
                    }

                    blockNum = nowBlock;
                    // The block's first record is counted from its offset in the block, which is
                    // past the rest of a record split at the previous block's end.
                    byteCount = (recordAddress & (Const.FirmwareUpdate.BlockSize - 1)) + numberOfBytes;

                    // The held tail was cut off at the old block's end, so it belongs to the new
                    // block and must follow the NEW request.
                    if ( !string.IsNullOrEmpty( text ) )
                    {
                        if ( !this.SendFirmwareData( text ) )
                        {
                            return false;
                        }

                        text = string.Empty;
                    }


                    if ( !this.SendFirmwareData( plaintext ) )
                    {
                        return false;
                    }
                }
                else
                {
                    //境界跨ぎの場合なので、やりとりする文字列を分割して置く
                    if ( (byteCount + numberOfBytes) > Const.FirmwareUpdate.BlockSize )
                    {
                        int firstNumberOfBytes = Const.FirmwareUpdate.BlockSize - byteCount;
                        int secondNumberOfBytes = byteCount + numberOfBytes - Const.FirmwareUpdate.BlockSize;

                        // The tail keeps the record type and gets a count of address bytes + 1 +
                        // its data length, e.g. 3 + 8 = 11, "0b" for S1. Its address is moved
                        // forward by the bytes already sent and printed as addressLength lowercase
                        // hex digits.
                        string compensationCmd = plaintext.Substring( 0, 2 ) + ((addressLength + 2) / 2 + secondNumberOfBytes).ToString( "x2" );
                        compensationCmd += (recordAddress + firstNumberOfBytes).ToString( string.Format( "x{0}", addressLength ) );

                        // compensationCmd is as long as the original header (type, count and
                        // address), so the tail's data starts after that header plus the first
                        // part's hex digits, two per byte.
                        string compensationData = plaintext.Substring( compensationCmd.Length + firstNumberOfBytes * 2, secondNumberOfBytes * 2 );
                        // The checksum covers the part's own count, moved address and data.
                        int sumAdd = this.GetChecksum( compensationCmd.Substring( 2 ) + compensationData );

                        text = compensationCmd + compensationData + sumAdd.ToString( "x2" );

                        // This is the same value as firstNumberOfBytes. The head keeps the
                        // original address and gets a count of address bytes + 1 + the bytes that
                        // fit.
                        int originalFirstNumberOfBytes = Const.FirmwareUpdate.BlockSize - byteCount;

                        string originalFirstCmd = plaintext.Substring( 0, 2 ) + ((addressLength + 2) / 2 + originalFirstNumberOfBytes).ToString( "x2" );
                        originalFirstCmd += plaintext.Substring( 4, addressLength );

                        // The head's data is taken right after the header; the original record's
                        // checksum is dropped and a new one is computed over the count, address
                        // and head data.
                        string originalFirstData = plaintext.Substring( originalFirstCmd.Length, originalFirstNumberOfBytes * 2 );
                        int sumOri = this.GetChecksum( originalFirstCmd.Substring( 2 ) + originalFirstData );

                        if ( !this.SendFirmwareData( originalFirstCmd + originalFirstData + sumOri.ToString( "x2" ) ) )
                        {
                            return false;
                        }


                        // After this step byteCount equals BlockSize exactly.
                        byteCount = byteCount + originalFirstNumberOfBytes;
                    }

                    else
                    {
                        if ( !this.SendFirmwareData( plaintext ) )
                        {
                            return false;
                        }

                        // byteCount is a running sum of the data bytes sent in this block, not the
                        // highest offset reached, so gaps between addresses are not added to it.
                        byteCount = byteCount + numberOfBytes;
                    }
                }

                if ( (((count * 90d / texts.Count) + 1d) >= rate) )
                {
                    message = string.Format( progressMsg, rate );
                    ScreenManager.ScreenManager.UpdateProgressDialog( rate, message );
                    rate = rate + 10;
                }
            }
            // The rest of a record split at the end of the last block goes into the next block.
            if ( !string.IsNullOrEmpty( text ) && ( !this.ChangeBlock() || !this.SendFirmwareData( text ) ) )
            {
                return false;
            }
            if ( !this.FinishFirmwareUpdateData() )
            {
                return false;
            }

            // After END the method waits ResetDelay times AppConst.MS_TO_S before showing 100
            // percent and the success text. It then sends the reset request and does a simple
            // disconnect, leaving the dialog showing the success text.
            System.Threading.Thread.Sleep( Framework.Instance.SettingsManager.ToolSettings.Tuning.ResetDelay * AppConst.MS_TO_S );

            rate = 100;
            message = string.Format( progressMsg, rate );
            ScreenManager.ScreenManager.UpdateProgressDialog( rate, message );

            message = Framework.GetString( "UpdateFirmControl.Message.Success" );
            message = message + Environment.NewLine + Framework.GetString( "UpdateFirmControl.Message.Disconnect" );
            ScreenManager.ScreenManager.UpdateProgressDialog( 100, message );

            this.ResetDevice();
            this.mWrapper.Disconnect( true );

            return true;
        }
        #endregion

        #region 初期化制御系

        /// <summary>
        /// ファーム初期化
        /// </summary>
        /// <returns>成功：true / 失敗：false</returns>
        public bool InitializeFactory()
        {
            // A version read serves as the link check; on failure the dialog is closed and false
            // is returned.
            var formatMsg = Framework.GetString( "InitializeControl.Message.Progress" );
            var message = string.Format( formatMsg, 0 );

            // ダイアログを出す
            ScreenManager.ScreenManager.ShowProgressDialog( true, message, null, ScreenManager.ScreenManager.CancelButtonMode.HideAll );

            var version = "";

            if ( !this.GetVersion( out version ) )
            {
                // ダイアログを閉じる
                ScreenManager.ScreenManager.AbortProgressDialog();
                return false;
            }

            message = string.Format( formatMsg, 45 );
            ScreenManager.ScreenManager.UpdateProgressDialog( 45, message );

            SettingsManager.SettingsManager settingsManager = Framework.Instance.SettingsManager;
            // The code depends on the connection method: -12345 over USB and 12345 over Ethernet.
            // It is sent as two bytes, high byte first.
            int code = -12345;

            if( settingsManager.ConnectionMethod.Equals( AppConst.ConnectionMethodEther ))
            {
                code = 12345;
            }

            var addr = this.GetID( "DeviceManagement.Initialize.Factory" );
            var data = new List<byte>() { (byte) (code >> 8), (byte) (code) };

            // The write's result is not used; the dialog is moved to 100 percent with the success
            // text, and true is returned.
            this.mWrapper.WriteHoldingRegister( addr, data );

            message = Framework.GetString( "InitializeControl.Message.Success" );
            ScreenManager.ScreenManager.UpdateProgressDialog( 100, message );

            return true; 
        }
        /// <summary>
        /// ブロードキャストで探索メッセージを送信
        /// </summary>
        /// <returns>成功：true / 失敗：false</returns>
		public bool BroadcastSearchMessage()
        {
            lock ( mLock )
            {
                // Both ports come from the tuning settings. Replies are expected on recvPort, and
                // the search is also sent to recvPort on each broadcast address.
                var recvPort = Framework.Instance.SettingsManager.ToolSettings.Tuning.UDPRecvPort;
                var sendPort = Framework.Instance.SettingsManager.ToolSettings.Tuning.UDPSendPort;

                try
                {
                    if ( UDPRecvClient == null )
                    {

                        // The receive socket is static and shared across instances. It is made
                        // once and reused until StopSearchResultReceiving or Dispose sets it back
                        // to null. Its one receive loop starts here and re-arms itself.
                        UDPRecvClient = new UdpClient( new IPEndPoint( IPAddress.Any, recvPort ) );
                        UDPRecvClient.BeginReceive( UDPCallBack, null );
                    }

                    // A sender bound to sendPort is created on each call and closed after all
                    // sends. A port already in use throws a socket error, which is shown through
                    // Util.ShowError and gives false.
                    using ( UdpClient sender = new UdpClient( new IPEndPoint( IPAddress.Any, sendPort ) ) )
                    {
                        var buffer = Encoding.ASCII.GetBytes( Const.SEND_CODE );

                        //ダイレクツd-broadcast address　を取得する
                        foreach ( var address in GetDirectedBroadcastAddress() )
                        {
                            IPEndPoint remoteEP = new IPEndPoint( address, recvPort );

                            // Each send is logged with length > 0 as its success flag and the
                            // broadcast address as its target.
                            var length = sender.Send( buffer, buffer.Length, remoteEP );

                            // 送信ログを出力
                            Framework.Instance.LogManager.ComLog( true, length > 0, AppConst.ComType.Search, buffer, address.ToString() );
                        }

                        sender.Close();
                    }
                }
                catch ( Exception e )
                {
                    Util.ShowError( e.Message );
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 探索結果の受信を停止
        /// </summary>
        /// <returns>成功:true/失敗:false</returns>
		public bool StopSearchResultReceiving()
        {
            // Runs under mLock, so it cannot run while UDPCallBack is handling a datagram. The
            // pending receive's callback then finds the field null and returns without starting
            // another receive, and a later BroadcastSearchMessage creates a new socket.
            lock ( mLock )
            {
                try
                {
                    if ( UDPRecvClient != null )
                    {
                        UDPRecvClient.Close();
                        UDPRecvClient.Dispose();
                        UDPRecvClient = null;
                    }
                }
                catch ( Exception e )
                {
                    Util.ShowError( e.Message );
                    return false;
                }
                return true;
            }

        }

        #endregion

        #region IDisposable Support
        /// <summary>
        /// This flag is per instance, while the socket that Dispose closes is static.
        /// </summary>
        private bool disposedValue = false; // 重複する呼び出しを検出するには

        /// <summary>
        /// Only the shared UDP receive socket is released, and it is released whether the call
        /// comes from Dispose or from the finalizer. Because the socket is static, disposing or
        /// finalizing any one instance stops search receiving for all instances. Disconnecting the
        /// wrapper is left to Disconnect.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if ( !disposedValue )
            {
                //通信終了
                lock ( mLock )
                {
                    if ( UDPRecvClient != null )
                    {
                        UDPRecvClient.Close();
                        UDPRecvClient.Dispose();
                        UDPRecvClient = null;
                    }
                }


                disposedValue = true;
            }
        }

        /// <summary>
        /// Runs Dispose(false) when an instance is collected without Dispose, which also closes the
        /// static receive socket.
        /// </summary>
        ~CommunicationManager()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose( false );
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose( true );
        }
        #endregion
    }

}
