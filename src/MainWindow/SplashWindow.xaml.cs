/*
 * A splash window that stays up while the application initializes and then reports whether that
 * succeeded. On load, a timer starts and Initialize runs App.Initialize on the UI dispatcher.
 * While that work runs, mTokenSource is non-null. When it finishes, the finally block sets
 * mTokenSource to null. The timer ticks every two seconds and closes the window once mTokenSource
 * is null, passing mResult through as DialogResult. Execute turns that DialogResult into a plain
 * bool.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Welbetor.VZeroSettings.Commons;

namespace Welbetor.VZeroSettings.MainWindow
{
    /// <summary>
    /// Splash.xaml の相互作用ロジック
    /// </summary>
    public partial class SplashWindow : Window, IDisposable
    {   
        /// <summary>
        /// ShowDialog blocks until the timer closes the window. A DialogResult of null or false
        /// both give false.
        /// </summary>
        public static bool Execute()
        {
            using (var form = new SplashWindow())
            {
                return form.ShowDialog() == true;
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Non-null means initialization is still running. The close timer waits for it to become
        /// null.
        /// </summary>
        public CancellationTokenSource mTokenSource;
        private DispatcherTimer mCloseTimer;

        private class Const
        {
            /// <summary>
            /// The value is in seconds. It is the timer interval, so the splash stays up for at
            /// least this long.
            /// </summary>
            public static int SHORTEST_SHOWING_TIME = 2;
        }

        private SplashWindow()
        {
            mCloseTimer = new DispatcherTimer();
            mCloseTimer.Interval = new TimeSpan(0, 0, Const.SHORTEST_SHOWING_TIME);
            // The Tick handler is attached before the timer can be started in Window_Loaded.
            mCloseTimer.Tick += CloseTimer_Tick;

            InitializeComponent();

            // バージョン更新
            uiVersion.Text = Commons.Const.APP_VERSION;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private async void Initialize()
        {
            // Creating the source here is what tells the close timer that initialization has
            // begun.
            if (mTokenSource == null)
            {
                mTokenSource = new CancellationTokenSource();
            }

            try
            {
#pragma warning disable VSTHRD110 // Observe result of async calls
#pragma warning disable S3168 // "async" methods should not return "void"
                // The outer Task.Run posts back to this window's dispatcher, so App.Initialize
                // itself runs on the UI thread.
                await System.Threading.Tasks.Task.Run(async () =>
#pragma warning restore S3168 // "async" methods should not return "void"
                {
                    await this.Dispatcher.InvokeAsync(
                        new Action(() =>
                        {
                            var app = System.Windows.Application.Current as App;
                            bool? result = app?.Initialize();

                            // result is null when the current application is not an App, or when
                            // its Initialize returns null. Either case counts as failure.
                            if (!(result.HasValue))
                            {
                                this.mResult = false;
                                return;
                            }

                            this.mResult = (bool)result;

                        })
                    );

                });
#pragma warning restore VSTHRD110 // Observe result of async calls
            }
            catch (Exception ex)
            {
                // An exception from App.Initialize, rethrown by the awaited dispatcher operation,
                // is shown to the user and marks initialization as failed.
                Util.ShowWindowsErrorDialog(ex.Message, MessageBoxImage.Hand);
                this.mResult = false;
            }
            finally
            {
                // 初期化終了
                this.mTokenSource.Dispose();
                // Setting the source to null is the signal the close timer polls for, and it runs
                // on success and failure alike.
                this.mTokenSource = null;
            }
        }

        /// <summary>
        /// できるだけの初期化が終了したら、閉じる命令。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            // The timer keeps ticking until initialization ends. For example, if initialization
            // finishes after 0.5 s, the window closes at the 2 s tick; if it finishes at 2.5 s,
            // the window closes at 4 s.
            if (this.mTokenSource == null)
            {
                // 初期化が終了したら、もしくは続行不能なエラーなら...
                this.mCloseTimer.IsEnabled = false;
                // The dialog result is set before Close so that ShowDialog in Execute returns it.
                this.DialogResult = this.mResult;
                this.Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Starting the timer before Initialize guarantees that a tick eventually sees the
            // finished state, even if initialization fails at once.
            this.mCloseTimer.Start();
            this.Initialize();
        }

        /// <summary>
        /// マウス押下時にマウスの座標を記録する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // マウスの左ボタンが押されていない場合は処理しない
            if ( e.LeftButton == MouseButtonState.Pressed )
            {
                // マウスの座標を記録する  
                this.mMousePoint = e.GetPosition(this);
            }
        }

        /// <summary>
        /// マウスドラッグでウィンドウを移動させる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // マウスの左ボタンが押されていない場合は処理しない
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The offset is measured from the point recorded in Window_MouseDown. For example,
                // pressing at (10,10) and moving to (15,12) moves the window 5 right and 2 down,
                // which keeps the grab point under the cursor.
                var tmpPoint = e.GetPosition(this);

                this.Left += (tmpPoint.X - this.mMousePoint.X);
                this.Top  += (tmpPoint.Y - this.mMousePoint.Y);
            }
        }

        private System.Windows.Point mMousePoint;
        /// <summary>
        /// It stays false unless App.Initialize returns true.
        /// </summary>
        private bool mResult;
    }
}
