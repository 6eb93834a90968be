/*
 * A modal login prompt that collects a user ID and a password. The window is its own DataContext.
 * Every edit re-runs one check, and that check enables the connect button only when both fields
 * are non-empty. On connect, the dialog writes both values into its owner when the owner is a
 * ConnectDialog, and then closes with DialogResult true. Cancel and the close button both return
 * false. Typing and paste in both fields go through shared Handler filters before the text reaches
 * the control.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Welbetor.VZeroSettings.Commons;

namespace Welbetor.VZeroSettings.MainWindow
{
    /// <summary>
    /// PasswordDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class PasswordDialog : Window, IDisposable, INotifyPropertyChanged
    {
        public PasswordDialog()
        {
            // DataContextはこのクラス
            this.DataContext = this;

            // uiUserID and uiPassword exist only after InitializeComponent, so the handler setup
            // below must come after this call.
            this.InitializeComponent();

            //ハンドラの登録
            Welbetor.VZeroSettings.Commons.Util.DeregisterSpaceKeyEvent(uiUserID);
            // The same Util call is applied to both inputs, so the two fields get identical
            // space-key handling.
            Welbetor.VZeroSettings.Commons.Util.DeregisterSpaceKeyEvent(uiPassword);

        }

        /// <summary>
        /// プロパティ更新通知のイベントハンドラ
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ更新通知メソッド
        /// プロパティ更新に使用する
        /// </summary>
        /// <param name="name">更新したプロパティ名</param>
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// クラスの後始末の処理
        /// </summary>
        public void Dispose()
        {
         }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void AnyText_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // TextChanged covers only the ID box. A PasswordBox raises PasswordChanged instead,
            // which uiPassword_PasswordChanged handles with the same check.
            this.uiConnectButton.IsEnabled = this.IsValidParameters();
        }

        /// <summary>
        /// パラメータの値のバリデーション
        /// </summary>
        /// <returns>true：OK、false：NG</returns>
        private bool IsValidParameters()
        {
            // Both fields must hold at least one character. For example, an ID of "admin" with an
            // empty password returns false and leaves the button disabled.
            if ( !string.IsNullOrEmpty(this.uiUserID.Text) && !string.IsNullOrEmpty(this.uiPassword.Password))
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// 「接続」ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void uiConnectButton_Click(object sender, RoutedEventArgs e)
        {
            // The values are handed back only through a ConnectDialog owner. With any other owner,
            // or no owner, they are dropped, but the dialog still closes with true.
            var ownerObj = this.Owner as ConnectDialog;
            if (ownerObj != null)
            {
                ownerObj.ID = this.uiUserID.Text;
                ownerObj.Password = this.uiPassword.Password;
            }

            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// 「キャンセル」ボタン押下の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void uiCancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void uiPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.uiConnectButton.IsEnabled = this.IsValidParameters();
        }

        private void StackPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove lets the borderless window be dragged from this panel. It must run while
            // the left button is down.
            this.DragMove();
        }

        /// <summary>
        /// 許可する以外の入力があったら事前に止める
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void uiUserID_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // ID keystrokes are checked by a different Handler rule than password keystrokes.
            Handler.PreviewIDTextInput(sender, e);
        }

        /// <summary>
        /// 許可する以外の入力があったら事前に止める(暗号化したパスワードの表示箇所に使用する)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void uiPassword_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Handler.PreviewPassTextInput(sender, e);
        }

        /// <summary>
        /// ペーストに許可する以外の入力があったら事前に止める
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void uiUserID_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Paste commands on both fields go through the same ExecuteASCIIPaste filter.
            Handler.ExecuteASCIIPaste(sender, e);
        }

        /// <summary>
        /// ペーストに許可する以外の入力があったら事前に止める(暗号化したパスワードの表示箇所に使用する)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void uiPassword_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Handler.ExecuteASCIIPaste(sender, e);
        }
    }

        
}
