/*
 * Screen wrapper that places one lazily created MonitorControl in its panel and forwards Show,
 * Hide, resets and size changes to it.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Welbetor.VZeroSettings.Managers.ScreenManager;

namespace Welbetor.VZeroSettings.Screens.MonitorScreen.Views
{
    public partial class MonitorScreen : UserControl, IScreen
    {
        private MonitorControl mMonitorView = null;

        /// <summary>
        /// Uses the field directly; it is non-null once the constructor has run, since the
        /// constructor reads MonitorView.
        /// </summary>
        public void ForceSizeChanged(System.Drawing.Size size) 
        {
            mMonitorView.ForceSizeChanged(size);
        }

        public void Reset() 
        {
            mMonitorView.ResetUiState();
        }


        /// <summary>
        /// Created on first read and reused, so every method talks to the same control.
        /// </summary>
        public MonitorControl MonitorView
        {
            get
            {
                if (mMonitorView is null)
                {
                    mMonitorView = new MonitorControl();
                }
                return mMonitorView;
            }
        }

        public MonitorScreen()
        {
            InitializeComponent();
            this.uiView?.Children?.Clear();
            this.uiView.Children.Add(this.MonitorView);
        }

        public void Show() 
        {
            MonitorView?.Show();
        }
        public void Hide()
        {
            MonitorView?.Hide();
        }

        public void ChangeLanguage(CultureInfo culture)
        {
           InitializeComponent();
        }
    }
}
