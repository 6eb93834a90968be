/*
 * A bindable row for a list of connection targets that holds four text values: IP address, tag,
 * device number and last-access time. Each property setter stores the new value and then raises
 * PropertyChanged with the property's own name, so a bound list view redraws that cell.
 */
using System.ComponentModel;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using Welbetor.VZeroSettings.Commons;

namespace Welbetor.VZeroSettings.MainWindow
{
    /// <summary>
    /// 接続先一覧の項目
    /// </summary>
    public class ConnectTargetItem : INotifyPropertyChanged
    {
        #region プロパティ
        /// <summary> IPアドレス </summary>

        private string mIPAddress;
        /// <summary> タグ </summary>
        private string mTag;
        /// <summary> 機器番号</summary>
        private string mSerialNum;
        /// <summary> 最終アクセス日時</summary>
        private string mLastAccess;

        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConnectTargetItem()
        {
            // All four fields start as empty strings rather than null, so a binding or a string
            // call on a fresh item never meets null.
            this.mIPAddress = "";
            this.mTag = "";
            this.mSerialNum = "";
            this.mLastAccess = "";
        }
        #endregion

        #region IPアドレス

        /// <summary>
        /// プロパティ更新通知のイベントハンドラ
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// プロパティ更新通知メソッド
        /// プロパティ更新に使用する
        /// </summary>
        /// <param name="name">更新したプロパティ名</param>
        protected void OnPropertyChanged(string name)
        {
            // With no subscribers the event is null, and raising it then would throw, so the
            // notification is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// IPアドレスを取得・設定します。
        /// </summary>
        public string IPAddress
        {
            get { return this.mIPAddress; }
            set
            {
                this.mIPAddress = value;
                // The name passed must match the property name exactly, or bindings will not
                // refresh. There is no equality check, so assigning the same value again still
                // raises the event.
                this.OnPropertyChanged("IPAddress");
            }
        }
        #endregion IPアドレス

        #region 行タイトル
        /// <summary>
        /// 行タイトルを取得・設定します。
        /// </summary>
        public string Tag
        {
            get { return this.mTag; }
            set
            {
                this.mTag = value;
                this.OnPropertyChanged("Tag");
            }
        }
        #endregion 行タイトル

        #region 機器番号
        /// <summary>
        /// 機器番号を取得・設定します。
        /// </summary>
        public string SerialNum
        {
            get
            {
                return this.mSerialNum;
            }
            set
            {
                this.mSerialNum = value;
                this.OnPropertyChanged("SerialNum");
            }
        }
        #endregion 機器番号

        #region 最終接続時刻

        /// <summary>
        /// 最終接続時刻を取得・設定します。
        /// </summary>
        public string LastAccess
        {
            get
            {
                return this.mLastAccess;
            }
            set
            {
                this.mLastAccess = value;
                this.OnPropertyChanged("LastAccess");
            }
        }
        #endregion 最終接続時刻
    }
}
