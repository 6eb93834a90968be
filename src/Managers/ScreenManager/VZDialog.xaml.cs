/*
 * A custom message box. Callers set Message, Button and BoxImage, and each setter adjusts the
 * layout immediately. ShowVZDialog then shows the window modally and returns Result. Result starts
 * as Cancel, and only the OK button changes it to OK. Button handles only OK and OKCancel, and
 * BoxImage maps three icon kinds to resources.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Welbetor.VZeroSettings.Managers.ScreenManager
{
    /// <summary> VZConfig ダイアログクラス </summary>
    public partial class VZDialog : Window
    {
        /// <summary> ダイアログタイトル </summary>
        public string DialogTitle { get; set; } = string.Empty;

        /// <summary> ダイアログボタン押下結果 </summary>
        public MessageBoxResult Result { get; set; } = MessageBoxResult.Cancel;

        #region 入力パラメータ

        /// <summary> ダイアログアイコン配置 </summary>
        private MessageBoxImage mBoxImageOrg;
        /// <summary> ダイアログボタン配置 </summary>
        private MessageBoxButton mBoxButtonOrg;

        #endregion

        #region 関数

        /// <summary> コンストラクタ </summary>
        public VZDialog()
        {
            // Result starts as Cancel, so a dialog closed in any way other than its three buttons
            // reports Cancel.
            this.InitializeComponent();
        }

        /// <summary> OK/Yesボタンの表記 </summary>
        public string OKButtonLabel
        {
            // The property is write-only; its value is kept only as the button content.
            set
            {
                // Labels longer than three characters widen the button by half. For example, a
                // width of 80 becomes 120. Each such assignment multiplies again, so setting a
                // long label twice gives 2.25 times the original width.
                if (value.Length > 3)
                {
                    this.uiOKButton.Width *= 1.5;
                }

                this.uiOKButton.Content = value;
            }
        }

        /// <summary> ダイアログに表示するメッセージを取得・設定します。</summary>
        public string Message { get => this.uiMessage.Text; set => this.uiMessage.Text = value; }

        /// <summary> ダイアログボタン配置 </summary>
        public MessageBoxButton Button
        {
            get => this.mBoxButtonOrg;
            set
            {
                this.mBoxButtonOrg = value;

                // Only OK and OKCancel change the layout. Any other MessageBoxButton value is
                // stored, but the buttons keep their current visibility and alignment.
                switch (this.mBoxButtonOrg)
                {
                    case MessageBoxButton.OK:
                        // Hidden, unlike Collapsed, keeps the cancel area's space, so the layout
                        // does not shift.
                        this.uiCancelArea.Visibility = Visibility.Hidden;
                        this.uiOKArea.Visibility = Visibility.Visible;
                        // ボタンを画面の中央に配置する
                        this.uiButtonArea.HorizontalAlignment = HorizontalAlignment.Center;
                        break;
                    case MessageBoxButton.OKCancel:
                        this.uiCancelArea.Visibility = Visibility.Visible;
                        this.uiOKArea.Visibility = Visibility.Visible;
                        // ボタンを画面の右側に配置する
                        this.uiButtonArea.HorizontalAlignment = HorizontalAlignment.Right;
                        break;
                }
            }
        }

        /// <summary> ダイアログアイコン配置 </summary>
        public MessageBoxImage BoxImage
        {
            get => this.mBoxImageOrg;

            set
            {
                this.mBoxImageOrg = value;

                BitmapImage iconImage = null;
                // Error, Warning and Information share values with Hand, Exclamation and Asterisk,
                // so they hit the same cases. Any other image gives no icon.
                switch (this.mBoxImageOrg)
                {
                    case MessageBoxImage.Hand:
                        // If the resource is missing or is not a BitmapImage, the cast yields null
                        // and the icon area is hidden.
                        iconImage = Framework.GetResource("Icon11_Error32") as BitmapImage;
                        break;

                    case MessageBoxImage.Exclamation:
                        iconImage = Framework.GetResource("Icon10_Warning32") as BitmapImage;
                        break;

                    case MessageBoxImage.Asterisk:
                        iconImage = Framework.GetResource("Icon09_Inform32") as BitmapImage;
                        break;
                }

                // ビットマップをアイコンに配置する
                if (iconImage != null)
                {
                    this.uiIconArea.Visibility = Visibility.Visible;
                    this.uiIcon.Source = iconImage;
                }
                else
                {
                    this.uiIconArea.Visibility = Visibility.Hidden;
                }
            }
        }
#endregion

        #region 指令メソッド

        /// <summary> Windows 全体のメインのメッセージ ループを実行し、Windows ダイアログ ボックスを表示します。 </summary>
        /// <returns></returns>
        public MessageBoxResult ShowVZDialog()
        {
            // ShowDialog blocks until a handler closes the window. The handlers set Result before
            // they close it.
            this.ShowDialog();
            return this.Result;
        }

        #endregion

        #region イベント処理

        #region 画面操作

        /// <summary> 閉じるボタンを押下したときの処理 </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The title-bar close button is treated the same as Cancel.
            this.Result = MessageBoxResult.Cancel;
            this.Close();
        }

        /// <summary> ドラッグで移動できるようにする </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
     #endregion

        #region ボタン押下

        /// <summary> Cancelボタンを押下したときの処理 </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void uiCancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Cancel;
            this.Close();
            return;
        }

        /// <summary> OKボタンを押下したときの処理 </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void uiOKButton_Click(object sender, RoutedEventArgs e)
        {
            // This is the only place Result becomes OK.
            this.Result = MessageBoxResult.OK;
            this.Close();
            return;
        }

        #endregion

        #endregion

    }
}
