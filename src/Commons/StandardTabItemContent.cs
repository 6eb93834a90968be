using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace Welbetor.VZeroSettings.Commons
{
    /// <summary>
    /// StandardTabItemで使用するオブジェクト情報
    /// </summary>
    public class StandardTabItemContent : INotifyPropertyChanged
    {
        /// <summary> 
        /// TAB情報登録時の通知設定メソッド
        /// </summary> 
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>プロパティ変更通知を発生させます。</summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>タブ項目のチャンネル情報</summary>
        public int Channel { get; set; }
        /// <summary>TAB情報名称表示string型</summary>
        public string ChString { get => "CH" + Channel.ToString(); }
        private string mTag; // タグ名称

        /// <summary>
        /// BaseTag　または　Tag 名称
        /// </summary>
        public string TagName
        {
            // A disabled tab with an empty (or unset) tag shows the localized default tag text; an
            // enabled tab always shows the stored tag, even when empty.
            get => this.TabItemIsEnabled || !string.IsNullOrEmpty(this.mTag)
                ? this.mTag
                : Framework.GetString("Common.DefaultTagStrings");
            // Only this setter raises the change event for TagName, so toggling TabItemIsEnabled
            // alone does not refresh the displayed fallback text.
            set
            {
                this.mTag = value;
                this.OnPropertyChanged();
            }
        }

        private string mErrorString; // エラー情報

        /// <summary>エラー情報</summary>
        public string ErrorStatus
        {
            get => this.mErrorString;
            set
            {
                this.mErrorString = value;
                this.OnPropertyChanged();
                // The error icon follows the error text: null or empty hides it, anything else
                // shows it, so callers clear an error by setting an empty string.
                if (string.IsNullOrEmpty(this.mErrorString))
                {
                    this.ShowErrorIcon = false;
                    return;
                }
                this.ShowErrorIcon = true;
            }
        }

        private string mUnitString; // 監視項目 単位文字列
        /// <summary>
        /// 測定単位（例： V A  mS degC %）
        /// </summary>
        public string MonitorUnit
        {
            get => this.mUnitString;
            set
            {
                this.mUnitString = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>測定値の表示桁数</summary>
        public int MonitorSDP { get; set; }

        private double mValue; // 測定値

        /// <summary>測定値</summary>
        public double MonitorValue
        {
            get => this.mValue;
            set
            {
                // No change event is raised for MonitorValue itself; bindings see the update
                // through MonitorValueString.
                this.mValue = value;
                // NaN marks "no reading" and blanks the displayed text instead of formatting it;
                // the cast to decimal below would throw on NaN.
                if (double.IsNaN(value))
                {
                    this.MonitorValueString = "";
                }
                else
                {
                    // MonitorSDP must be set before the value, because the string is formatted
                    // once here and not rebuilt when the digit count changes. The decimal cast
                    // throws on infinities or values beyond the decimal range.
                    this.MonitorValueString = Util.ConvertToFloatString(this.MonitorSDP, (decimal)value);
                }
            }
        }

        private string mValueString; // 測定値文字情報
        /// <summary>
        /// 測定値の文字情報<br/>
        /// ユーザー入力が可能（単位文字列 k M nm μm G V A deg 等）
        /// </summary>
        public string MonitorValueString
        {
            get => this.mValueString;
            set
            {
                this.mValueString = value;
                this.OnPropertyChanged();
            }
        }

        private bool mIsEnable = false; // 有効/無効（ユーザー書き込み必要情報）
        /// <summary>
        /// 機器仕様によりテスト用のTab有効化
        ///　⇒ユーザー書き込みTab（無効状態 TabItemIsEnable=false）<br/>
        /// ※ 除外対象
        /// </summary>
        public bool TabItemIsEnabled
        {
            get => this.mIsEnable;
            set
            {
                this.mIsEnable = value;
                this.OnPropertyChanged();
            }
        }


        private bool mShowErrorIcon = false; // エラー有無によるエラーアイコン表示設定
        /// <summary>
        /// ErrorStatusの文字数によりエラー表示非表示を制限
        /// </summary>
        public bool ShowErrorIcon
        {
            get => this.mShowErrorIcon;
            set
            {
                this.mShowErrorIcon = value;
                this.OnPropertyChanged();
            }
        }

        private bool mShowMonitorValue = false; // 測定値アイコン表示設定
        /// <summary>
        /// Tab毎 測定値表示　無し: False／有り: True
        /// false：非表示・
        /// ｔｒｕｅ： 表示
        /// </summary>
        public bool ShowMonitorValue 
        {
            get => this.mShowMonitorValue;
            set
            {
                this.mShowMonitorValue = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// ユーザー書き込みパラメータ項目
        /// </summary>
        public UserControl ContentUI { get; set; }
    }
}
