using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Welbetor.VZeroSettings.Resources.Controls;

namespace Welbetor.VZeroSettings.Screens.SettingsScreen.Views
{
    /// <summary>
    /// TimeSyncControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TimeSyncControl : UserControl, INotifyPropertyChanged
    {
        #region Event

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }



        #endregion

        /// <summary>
        /// Same pair as in CommControl. IsEditMode shows uiTypeInput and IsRefMode shows
        /// uiTypeValue in the same column.
        /// </summary>
        public bool IsEditMode
        {
            get
            {
                return mIsEditMode;
            }
            set
            {
                mIsEditMode = value;
                OnPropertyChanged("IsEditMode");
            }
        }
        private bool mIsEditMode;

        public bool IsRefMode
        {
            get
            {
                return mIsRefMode;
            }
            set
            {
                mIsRefMode = value;
                OnPropertyChanged("IsRefMode");
            }
        }
        private bool mIsRefMode;

        public TimeSyncControl()
        {
            InitializeComponent();
            // The control is its own DataContext so the Visibility bindings find these properties.
            // Below, reference mode is set as the start state through the properties, so the
            // bindings are told of it.
            this.DataContext = this;

            IsEditMode = false;
            IsRefMode = true;
        }

        public void SettingScreen_EditModeChanged(bool isEditMode)
        {
            // 編集モードの変更
            IsEditMode = isEditMode;
            // The two flags are always set as opposites here.
            IsRefMode = !isEditMode;
        }
    }
}
