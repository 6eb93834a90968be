/*
 * A modal progress window driven from other threads. ShowProgressDialog stores the finish-confirm
 * flag and the cancel action, then blocks in ShowDialog. UpdateProgress and Abort marshal their
 * changes onto the window's dispatcher with InvokeAsync, so callers never block. At exactly 100,
 * the dialog either closes on its own or turns its cancel button into an OK button, depending on
 * the stored flag. Only a press of that button before 100 runs the cancel action.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Welbetor.VZeroSettings.Managers.ScreenManager
{
    /// <summary> 進捗ダイアログのクラス </summary>
    public partial class VZProgressDialog : Window
    {
        /// <summary> 中断するときのアクション </summary>
        private Action mCancelAction;
        /// <summary> ボタン表示モード </summary>
        private ScreenManager.CancelButtonMode mCancelButtonMode;
        /// <summary> ダイアログタイトル </summary>
        public string DialogTitle { get; set; } = string.Empty;
        /// <summary> ダイアログボタン押下結果 </summary>
        public MessageBoxResult Result { get; set; } = MessageBoxResult.OK;
        /// <summary> 終了確認ダイアログを表示するかのフラグ </summary>
        private bool mIsShowFinishConfirm = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VZProgressDialog()
        {
            InitializeComponent();
        }

        /// <summary> 表示メッセージ </summary>
        public string Message { get => uiMessage.Text; set => uiMessage.Text = value; }

        /// <summary>
        /// 進捗表示ダイアログ表示
        /// </summary>
        /// <param name="isShowFinishConfirm">終了確認ダイアログを表示するか</param>
        /// <param name="cancelAction">中断するときのアクション</param>
        public bool ShowProgressDialog(bool isShowFinishConfirm, Action cancelAction)
        {
            // Both values must be stored before ShowDialog, because that call does not return
            // until the window closes.
            mIsShowFinishConfirm = isShowFinishConfirm;
            mCancelAction = cancelAction;
            ShowDialog();
            // The return value is true whether the dialog finished, was cancelled or was aborted.
            return true;
        }

        /// <summary> ダイアログのボタンを非表示にするか </summary>
        public ScreenManager.CancelButtonMode CancelMode
        {
            set
            {
                // HideAll leaves no title bar and no cancel button, so without an update to 100 or
                // an Abort the user has no button to close the window.
                if (value == ScreenManager.CancelButtonMode.HideAll)
                {
                    // タイトルバーとキャンセルボタンを非表示
                    this.uiTitleBar.Visibility = Visibility.Collapsed;
                    this.uiCancelButton.Visibility = Visibility.Collapsed;
                }
                else if (value == ScreenManager.CancelButtonMode.ShowCancelButtonOnly)
                {
                    // タイトルバーを非表示
                    this.uiTitleBar.Visibility = Visibility.Collapsed;
                    this.uiCancelButton.Visibility = Visibility.Visible;
                }
                else
                {
                    this.uiTitleBar.Visibility = Visibility.Visible;
                    this.uiCancelButton.Visibility = Visibility.Visible;
                }

                mCancelButtonMode = value;
            }
            get => mCancelButtonMode;
        }


        /// <summary> ダイアログを中断させる </summary>
        public void Abort()
        {
            // The close is queued on the window's own dispatcher, so any thread can call this
            // without waiting.
            this.Dispatcher.InvokeAsync(
                () =>
                {
                    this.Close();
                }
            );
        }

        /// <summary>
        /// 全体の進捗とメッセージを更新するためのメソッド
        /// 引数の進捗が100%の場合、確認ダイアログを表示する
        /// </summary>
        /// <param name="progress">進捗(0~100の整数)</param>
        /// <param name="newMessage">メッセージ(何も変更しないなら空文字を渡す)</param>
        public void UpdateProgress(int progress, string newMessage = "")
        {
            // Only an exact value of 100 counts as finished. With confirmation enabled, the window
            // stays open until the user presses the relabelled button.
            if (progress == 100 && this.mIsShowFinishConfirm == true)
            {
                // キャンセルボタンから終了確認ボタンに変えて、終了してよいか確認を促す
                this.Dispatcher.InvokeAsync(
                    () =>
                    {
                        if (newMessage != "")
                        {
                            // 空じゃない場合は更新を行う
                            uiMessage.Text = newMessage;
                        }
                        // The label shows the raw number passed in, for example 45 becomes "45%".
                        uiIndicateLabel.Content = progress.ToString() + "%";
                        this.uiCancelButton.Visibility = Visibility.Visible;
                        // The button is made visible even in the HideAll and other modes, so the
                        // user can always dismiss a finished dialog.
                        this.uiCancelButton.Content = "OK";
                        this.uiBar.Value = progress;
                    }
                );
            }
            else
            {
                this.Dispatcher.InvokeAsync(
                    () =>
                    {
                        if (newMessage != "")
                        {
                            // 空じゃない場合は更新を行う
                            uiMessage.Text = newMessage;
                        }
                        uiIndicateLabel.Content = progress.ToString() + "%";
                        uiBar.Value = progress;

                        // Without confirmation, reaching 100 closes the window, and
                        // ShowProgressDialog then returns.
                        if (progress == 100)
                        {
                            this.Close();

                        }
                    }
                );
            }
        }

        /// <summary> 閉じるボタンを押下したときの処理 </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Result keeps its current value, OK by default, and the cancel action does not run.
            this.Close();
        }

        /// <summary> ドラッグで移動できるようにする </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary> OK or キャンセルボタンを押下したときの処理 </summary>
        private void uiCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The bar reads 100 only after UpdateProgress received 100, so at that point this
            // button acts as OK.
            if (this.uiBar.Value == 100)
            {
                // 100%の時はOKボタンに挙動を変える
                this.Result = MessageBoxResult.OK;
            }
            else
            {
                // キャンセルボタン
                this.Result = MessageBoxResult.Cancel;
                // The action runs before Close. ScreenManager's default action sets the cancel
                // flag and queues an Abort as well.
                mCancelAction?.Invoke();
            }

            this.Close();
        }
    }
}
