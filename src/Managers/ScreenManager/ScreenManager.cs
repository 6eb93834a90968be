/*
 * A static hub for the main window and the application's modal dialogs. Message, calibration and
 * progress dialogs are created on the application dispatcher. Each one is wrapped in
 * StartShowingDialog and EndShowingDialog, which count open dialogs and keep the main window
 * disabled while any are up. Only one progress dialog is tracked, through ProgressDialogHandle.
 * Workers update or abort it from any thread, and read the shared cancel flag under a lock.
 * Instance methods forward to MainWindow, which exists only after ShowMainWindow has run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.MainWindow;

namespace Welbetor.VZeroSettings.Managers.ScreenManager
{
    /// <summary>
    /// Viewを管理するクラスです。
    /// MessageBoxの表示や進捗率を表示するアプリケーションモーダルなメッセージボックスの表示等を行います。
    /// </summary>
    public class ScreenManager
    {
        #region     定数
        /// <summary> ダイアログ最小幅 </summary>
        private const int DIALOG_MIN_WIDTH = 300;
        /// <summary> ダイアログ最小高さ </summary>
        private const int DIALOG_MIN_HEIGHT = 150;
        #endregion

        #region     プロパティ
        /// <summary> 同期処理用のオブジェクト </summary>
        static private object UniversalLockObject = new object();
        /// <summary> 汎用フラグ </summary>
        private static bool UniversalFlag = false;
        /// <summary> 表示中のダイアログの数 </summary>
        static private int mShowingDialogsNumber = 0;

        #endregion

        #region プロパティ

        /// <summary> メインウィンドウ </summary>
        public static MainWindow.MainWindow MainWindow { get; private set; } = null;

        /// <summary> 進捗ダイアログの進捗管理キャッスト済ハンドル </summary>
        public static object ProgressDialogHandle { get; private set; } = null;

        /// <summary> ダイアログのボタン表示モード </summary>
        public enum CancelButtonMode
        {
            /// <summary> すべてのコントロールを表示 </summary>
            ShowAll = 0,
            /// <summary> キャンセルボタンのみ表示 </summary>
            ShowCancelButtonOnly = 1,
            /// <summary> すべてのコントロールを非表示 </summary>
            HideAll = 2,
        }
        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ScreenManager()
        {
            // Constructing an instance is what subscribes to language-change notifications.
            Initialize();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Initialize()
        {
            // 言語切り替え通知ハンドラ登録
            Framework.LanguageChanged -= LanguageChangedHandler;
            // Removing the handler first means that calling Initialize again on the same instance
            // never registers it twice. The removal matches only a handler bound to this instance.
            Framework.LanguageChanged += LanguageChangedHandler;

        }

        /// <summary>
        /// 言語切り替え通知ハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LanguageChangedHandler(object sender, LanguageChangedEventArgs e)
        {
            // A language change before the main window exists is ignored.
            MainWindow?.ChangeLanguage();
        }
        #endregion
        #region メソッド
        /// <summary>
        /// 進捗ダイアログでキャンセルボタン入力時の処理です。
        /// 必ず予定している動作なので、引数の検査は行いません。
        /// </summary>
        private static void CancelEventHandler()
        {
            // The flag is set before the abort, so a worker that polls GetCancelFlag sees the
            // cancel even while the dialog close is still queued.
            SetCancelFlag(true);
            AbortProgressDialog();
        }

        /// <summary>
        /// ダイアログを表示することを、表示したダイアログをカウントするクラスに報告するメソッド
        /// </summary>
        private static void StartShowingDialog()
        {
            if (MainWindow != null)
            {
                MainWindow.IsEnabled = false;
            }

            // Interlocked keeps the count correct when several dialogs are opened through
            // different dispatcher calls.
            Interlocked.Increment(ref mShowingDialogsNumber);
        }

        /// <summary>
        /// ダイアログを閉じたことを報告するメソッド
        /// </summary>
        private static void EndShowingDialog()
        {
            Interlocked.Decrement(ref mShowingDialogsNumber);
            // The main window is re-enabled only when no dialogs remain. For example, with two
            // open the count is 2; closing one leaves 1, and the window stays disabled.
            if (0 >= mShowingDialogsNumber && MainWindow != null)
            {
                MainWindow.IsEnabled = true;
            }
        }

        /// <summary>
        /// メインウインドウを表示するメソッド
        /// </summary>
        public void ShowMainWindow()
        {
            // This sets the static MainWindow that every forwarding method and dialog owner relies
            // on, so it must run before them.
            MainWindow = new MainWindow.MainWindow();

            MainWindow.Show();
        }

        /// <summary>
        /// ホーム画面表示メソッド
        /// </summary>
        public void ShowHomeScreen()
        {
            // There is no null check, so this requires ShowMainWindow to have run first.
            MainWindow.ShowHomeScreen();
        }

        /// <summary>
        /// 画面の入力値更新メソッド
        /// </summary>
        /// <param name="isNeedSettingScreenUpdate">セッティング画面更新要否</param>
        public void UpdateSource(bool isNeedSettingScreenUpdate)
        {
            MainWindow.UpdateSource(isNeedSettingScreenUpdate);
        }

        /// <summary>
        /// 左端メニュー有無メソッド
        /// </summary>
        /// <param name="isEnable">bool</param>
        public void ChangeLeftMenuEnable(bool isEnable)
        {
            MainWindow.ChangeLeftMenuEnable(isEnable);
        }

        /// <summary>
        /// 各画面のプロパティ有効無効切替
        /// </summary>
        /// <param name="isEnable">true:有効、false:無効</param>
        public void ChangeMainWindowEnable(bool isEnable)
        {
            // This sets the flag directly and does not touch the open-dialog count, so the next
            // EndShowingDialog that reaches zero can re-enable the window.
            MainWindow.IsEnabled = isEnable;
        }

        /// <summary>
        /// 各画面プロパティ・Fieldの再設定
        /// </summary>
        public void ResetScreens()
        {
            MainWindow?.ResetScreens();
        }

        /// <summary>
        /// セッティング画面Field値と値Dicoの取得
        /// </summary>
        /// <returns>セッティング画面Field値と値Dicoの</returns>
        public Dictionary<string, string> GetSettingsScreenFieldValueDic()
        {
            // Before the main window exists, this returns null rather than a dictionary.
            return MainWindow?.GetSettingsScreenFieldValueDic();
        }

        /// <summary>
        /// Windows標準のメッセージボックスを表示させます。
        /// </summary>
        /// <param name="button">ボタンの種類</param>
        /// <param name="message">表示するメッセージ</param>
        /// <param name="image">ダイアログボックスの中央に表示されるアイコン</param>
        public static MessageBoxResult ShowMessageDialog(MessageBoxButton button, string message,
                                                         MessageBoxImage image = MessageBoxImage.None)
        {
            MessageBoxResult result = MessageBoxResult.None;

                // Invoke is synchronous, so callers on worker threads block until the user answers
                // and then read the result.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {

                    StartShowingDialog();
                    var msgBox = new VZDialog()
                    {
                        Message = message,
                        Button = button,
                        BoxImage = image,
                        Owner = MainWindow
                    };

                    // The height is fixed at 200, whatever the message length.
                    msgBox.Height = 200;
                    msgBox.Topmost = true;

                    if (MainWindow != null)
                    {
                        msgBox.Owner = MainWindow;
                    }
                    else
                    {
                        // With no owner to center on, the box is centered on the screen instead.
                        msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }

                    // ShowVZDialog blocks inside the dispatcher call until a button or the close
                    // button ends the dialog.
                    msgBox.ShowVZDialog();
                    result = msgBox.Result;

                    EndShowingDialog();

                });

            return result;
        }

        /// <summary>
        /// キャリブレーション結果ダイアログを表示させます。
        /// </summary>
        /// <param name="rangeName">レンジ名</param>
        /// <param name="zeroValue">ゼロ値 (μV)</param>
        /// <param name="fullValue">スパン値 (μV)</param>
        public static MessageBoxResult ShowCalibrationResultDialog(string rangeName, double zeroValue, double? fullValue=null)
        {
            MessageBoxResult result = MessageBoxResult.None;

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {

                ScreenManager.StartShowingDialog();
                CalibrationDialog calibDialog = new CalibrationDialog()
                {
                    Owner = MainWindow,
                    RangeName = rangeName
                };

                // With no span value, the zero-only mode is used and 0 is passed as the unused
                // span.
                if (fullValue == null)
                {
                    // ゼロ値のみの結果を表示する
                    calibDialog.ShowCalibrationDialog(CalibrationDialog.Mode.ZeroResult, zeroValue, 0);
                }
                else
                {
                    // ゼロ値とスパン値の結果を表示する
                    calibDialog.ShowCalibrationDialog(CalibrationDialog.Mode.FullResult, zeroValue, (double)fullValue);
                }
                result = calibDialog.Result;

            ScreenManager.EndShowingDialog();

            });

            return result;

        }

        /// <summary>
        /// 進捗管理用ダイアログを表示するためのメソッド
        /// 注意：同時に２つ以上表示しないでください。
        /// </summary>
        /// <param name="isShowFinishConfirm">終了確認用のダイアログを進捗が100%になったときに終了ボタンを押すまで強制的に表示させるかのフラグ</param>
        /// <param name="message">ダイアログに表示されるメッセージ</param>
        /// <param name="cancel">キャンセルボタンが押されたときの動作（不要ならnullを渡す、nullの場合はCancelEventHandlerが登録される）</param>
        /// <param name="cancelButtonMode">ダイアログのボタン表示モード</param>
        /// <returns>表示準備を完了した進捗ダイアログのハンドル</returns>
        public static object ShowProgressDialog(bool isShowFinishConfirm, string message,
                                                Action cancel = null,
                                                CancelButtonMode cancelButtonMode = CancelButtonMode.ShowAll
                                                )
        {
            object dialog = null;

            // 事前に表示してあるのに進捗ダイアログを表示させようとしたとき、表示中のダイアログを閉じて表示させる
            System.Windows.Application.Current.Dispatcher.Invoke
            (
                () => {
                    // A previous progress dialog is closed before the new one is made. Abort
                    // queues the close, so it completes asynchronously.
                    if (ProgressDialogHandle != null)
                    {
                        (ProgressDialogHandle as VZProgressDialog).Abort();
                    }

                    var progress = new VZProgressDialog();
                    progress.Message = message;
                    progress.Owner = MainWindow;
                    progress.CancelMode = cancelButtonMode;

                    // 進捗ダイアログをキャンセルさせたかの設定状態を解除する
                    // Cleared here, before this method returns, so a worker that polls the flag
                    // right after the call does not see the previous dialog's cancel.
                    SetCancelFlag(false);

                    // The dialog is captured for the asynchronous display below and for the
                    // returned handle.
                    dialog = progress;
                }
            );



            // 進捗ダイアログの表示を開始
            // 表示は非同期で処理を実施するため注意
            System.Windows.Application.Current.Dispatcher.BeginInvoke
            (
                new Action(() => {
                    // This callback is queued, not run immediately, so the method returns before
                    // the dialog is visible. Once it runs, ShowDialog blocks here until the dialog
                    // closes, and only then is the count decremented.
                    ScreenManager.StartShowingDialog();

                    if (cancel == null)
                    {
                        // With no cancel action supplied, a cancel sets the shared flag and closes
                        // the dialog.
                        cancel = CancelEventHandler;
                    }

                    (dialog as VZProgressDialog).ShowProgressDialog(isShowFinishConfirm, cancel);

                    ScreenManager.EndShowingDialog();

                })
            );

            // 表示準備が完了したら、まだ未表示であるが、表示準備を完了した進捗ダイアログのハンドルを渡す
            ProgressDialogHandle = dialog;

            // The handle refers to a created but not yet shown dialog. Updates sent through it are
            // queued on the same dispatcher.
            return dialog;
        }

        /// <summary>
        /// 進捗管理用ダイアログの進捗を更新するためのメソッド
        /// 進捗が100%になったら自動的にダイアログを閉じる
        /// </summary>
        /// <param name="progress">進捗</param>
        /// <param name="newMessage">変更したいメッセージ</param>
        public static void UpdateProgressDialog(int progress, string newMessage = "")
        {
            // An update with no progress dialog is logged and dropped instead of throwing.
            if (ProgressDialogHandle == null)
            {
                // 意図しない進捗ダイアログ更新を防ぐ
                // 流すだけ流して続行
                Framework.Instance.LogManager.DebugLog("進捗ダイアログエラー");
                return;
            }

            (ProgressDialogHandle as VZProgressDialog)?.UpdateProgress(progress, newMessage);
        }

        /// <summary>
        /// 進捗ダイアログをキャンセルさせるメソッド
        /// </summary>
        public static void AbortProgressDialog()
        {
            (ProgressDialogHandle as VZProgressDialog)?.Abort();
        }

        /// <summary>
        /// 汎用フラグを取得する
        /// </summary>
        /// <returns>汎用フラグの現在の状態</returns>
        public static bool GetCancelFlag()
        {
            bool flag;
            // The lock keeps the UI thread, which sets the flag, and workers, which read it,
            // consistent.
            lock (UniversalLockObject)
            {
                flag = UniversalFlag;
            }
            return flag;
        }

        /// <summary>
        /// 汎用フラグを設定する
        /// </summary>
        /// <param name="state">設定する状態</param>
        public static void SetCancelFlag(bool state)
        {
            lock (UniversalLockObject)
            {
                UniversalFlag = state;
            }
        }

        /// <summary>
        /// 汎用フラグの状態を取得し、フラグの状態に応じて、内容があれば初期化する
        /// </summary>
        /// <returns>汎用フラグの現在の状態</returns>
        public static bool GetAndChangeFlag()
        {
            bool flag;
            // Reading and clearing happen under one lock. For example, with the flag true, the
            // first caller gets true and clears it, and a second caller gets false, so only one
            // reaction to a cancel occurs.
            lock (UniversalLockObject)
            {
                flag = UniversalFlag;
                if (UniversalFlag)
                {
                    UniversalFlag = false;
                }
            }
            return flag;
        }
        #endregion
    }
}
