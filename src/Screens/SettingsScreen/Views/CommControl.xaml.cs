/*
 * Communication settings panel that uses itself as its DataContext. It exposes two opposite flags,
 * IsEditMode and IsRefMode, which the settings screen switches through
 * SettingScreen_EditModeChanged. When the uiPermInput selection changes, UpdateLimit is raised so
 * a listener can react. Text typed into uiTagInput is checked by the shared
 * Handler.PreviewUnicodeTextInput.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welbetor.VZeroSettings.Resources.Controls;
using Welbetor.VZeroSettings.Commons;

namespace Welbetor.VZeroSettings.Screens.SettingsScreen.Views
{
    /// <summary>
    /// CommControl.xaml の相互作用ロジック
    /// </summary>
    public partial class CommControl : UserControl, INotifyPropertyChanged
    {
        #region Event

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers pass the property name as a string literal, so renaming a property means
        /// changing that string too.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }


        public event EventHandler UpdateLimit;

        #endregion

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

        ISettingsHost mOwner;

        public CommControl(ISettingsHost owner)
        {
            mOwner = owner;
            InitializeComponent();
            this.DataContext = this;

            // The starting state is reference mode, set through the properties so the bindings
            // that already read the DataContext are told of it.
            IsEditMode = false;
            IsRefMode = true;
        }

        /// <summary>
        /// After this call the two flags are always opposite: passing true turns edit mode on and
        /// reference mode off, and passing false does the reverse.
        /// </summary>
        public void SettingScreen_EditModeChanged(bool isEditMode)
        {
            // 編集モードの変更
            IsEditMode = isEditMode;
            IsRefMode = !isEditMode;
        }


        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        private void uiPermInput_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Raised with null as the event args, so handlers must not read them.
            UpdateLimit?.Invoke(this, null);
        }

        private void uiTagInput_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Handler.PreviewUnicodeTextInput(sender, e);
        }

    }
}
