/*
 * Runs a borderless connection dialog with two tabs: one where the user types the target and
 * credentials, and one that lists devices found by the framework's device searcher. Both child
 * controls write their chosen values into this dialog's public properties and switch its connect
 * button on or off. Connect closes with DialogResult true, asking for a password first unless the
 * input tab is active; the cancel button closes with false. The searcher runs only while the
 * search tab is selected, and it is stopped on a tab change, on connect and on cancel, which
 * unhooks its update handler.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Resources.Styles;

namespace Welbetor.VZeroSettings.MainWindow
{
	/// <summary>
	/// ConnectDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class ConnectDialog : Window, INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Both are created once in Initialize and kept for the dialog's life, so handlers can
		/// start or stop the search and re-validate input without looking up the tab items.
		/// </summary>
		private InputControl mInputControl;
		private SearchControl mSearchControl;

		/// <summary>
		/// Initialize writes these fields directly, before DataContext is set, so the starting
		/// values raise no change notification.
		/// </summary>
		private bool mIsConnect;
		private bool mIsDisConnect;
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
		public bool IsConnect
		{
			get
			{
				return mIsConnect;
			}
			set
			{
				mIsConnect = value;
				OnPropertyChanged("IsConnect");
			}
		}

		public bool IsDisConnect
		{
			get
			{
				return mIsDisConnect;
			}
			set
			{
				mIsDisConnect = value;
				OnPropertyChanged("IsDisConnect");
			}
		}

		/// <summary>
		/// Bound to the tab control. Initialize adds the input tab first and the search tab second,
		/// and handlers test each item's ContentUI type to tell which tab is active.
		/// </summary>
		public ObservableCollection<TabItemContent> TabItemContentList { get; set; } = new ObservableCollection<TabItemContent>();

		/// <summary>
		/// Filled by InputControl.IsValidParameters or by a row selection on the search tab; the
		/// search tab sets only ConnectionMethod and IP, so ID and Password keep whatever the input
		/// tab last validated.
		/// </summary>
		public string ID { get; set; }
		public string Password { get; set; }
		public string ConnectionMethod { get; set; }
		public string IP { get; set; }
		public string DeviceName { get; set; }

		/// <summary>
		/// Raised only from the cancel button, always with false, and only when the dialog was
		/// opened with isConnect false.
		/// </summary>
		public event ConnectNotifyEventHandler ConnectNotifyEvent;
		public delegate void ConnectNotifyEventHandler(bool isConnect);

		/// <summary>
		/// ConnectDialog
		/// </summary>
		public ConnectDialog(bool isConnect)
		{
			InitializeComponent();

			// Initialize must follow InitializeComponent because it writes to named elements such
			// as uiSerialNoValue; DataContext is set last so bindings see the filled tab list.
			Initialize(isConnect);
			DataContext = this;
		}

		public void Dispose()
		{
		}

		public void SetConnectButtonEnable(bool isEnable)
		{
			// Enabling sets IsEnabled before marking the button prominent, and disabling clears
			// prominence before IsEnabled, so the prominent style is only set on an enabled
			// button.
			if (isEnable)
			{
				uiConnectButton.IsEnabled = true;
				AttachedProperties.SetIsProminent(uiConnectButton, true);
			}
			else
			{
				AttachedProperties.SetIsProminent(uiConnectButton, false);
				uiConnectButton.IsEnabled = false;
			}
		}

		/// <summary>
		/// 接続
		/// </summary>
		public void Connect()
		{
			bool isContinue = false;

			// On the input tab the password was already typed, so no prompt is shown; on the
			// search tab, or with no tab selected, the dialog closes only if PasswordDialog
			// returns true.
			if (uiTab.SelectedItem is TabItemContent selected && selected.ContentUI is InputControl)
			{
				isContinue = true;
			}
			else
			{
				using (var dlg = new PasswordDialog())
				{
					dlg.Owner = this;
					if (dlg.ShowDialog() == true)
					{
						isContinue = true;
					}
				}
			}

			if (isContinue)
			{
				// Stopping first unhooks ListUpdate, so search results stop reaching this dialog
				// before it closes.
				mSearchControl?.StopSearch();

				DialogResult = true;
				Close();
			}
		}

		/// <summary>
		/// 初期処理
		/// </summary>
		/// <returns>true=正常　false=異常</returns>
		private bool Initialize(bool isConnect)
		{
			mIsConnect = isConnect;
			mIsDisConnect = !isConnect;

			// タブ
			mInputControl = new InputControl(this);
			// SearchControl takes its owner through a property, so OwnerDialog must be set here
			// before any search result or row selection reaches it.
			mSearchControl = new SearchControl();
			mSearchControl.OwnerDialog = this;
			TabItemContentList.Add(new TabItemContent() { TitleGuideResource = mInputControl.TitleGuide, TabHeaderResource = mInputControl.TabHeader, ContentUI = mInputControl });
			TabItemContentList.Add(new TabItemContent() { TitleGuideResource = mSearchControl.TitleGuide, TabHeaderResource = mSearchControl.TabHeader, ContentUI = mSearchControl });

			// The serial number and the VZ_TAG setting are shown only for an existing connection;
			// a missing tag setting leaves the text null.
			if (isConnect)
			{
				uiSerialNoValue.Text = Framework.Instance.SettingsManager.DeviceSettings.SerialNumber;
				uiTagValue.Text = Framework.Instance.SettingsManager.FindSettingByIDLocal("VZ_TAG")?.Value;
			}

			//Language
			if (Framework.Instance.SettingsManager.ToolSettings.ToolSettingsGeneral.Language == Const.CultureUS)
			{
				// For any other language the two menu items keep the states from the markup.
				// Setting English here raises MenuItem_Checked, which returns early because the
				// language already matches.
				uiMenuItemEnglish.IsChecked = true;
				uiMenuItemJapanese.IsChecked = false;
			}

			return true;
		}

		private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var selectedTabItem = uiTab.SelectedItem as TabItemContent;

			if (selectedTabItem != null)
			{
				uiTitleGuide.SetResourceReference(TextBlock.TextProperty, selectedTabItem.TitleGuideResource);
			}

			// Entering the search tab starts the searcher and disables connect until a row is
			// picked; leaving it stops the searcher and re-validates the input fields so the
			// button matches them.
			if (selectedTabItem?.ContentUI is SearchControl)
			{
				mSearchControl?.StartSearch();
				SetConnectButtonEnable(false);
			}
			else
			{
				mSearchControl?.StopSearch();

				// Comparing with true treats a null mInputControl as invalid.
				if (mInputControl?.IsValidParameters() == true)
				{
					SetConnectButtonEnable(true);
				}
				else
				{
					SetConnectButtonEnable(false);
				}
			}

			// 切替速度でTabControl上のGridが更新されないことがあるための安全策．
			Thread.Sleep(100);
		}

		private void ConnectButton_Click(object sender, RoutedEventArgs e)
		{
			Connect();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// As in Connect, the search is stopped so the searcher no longer raises updates into
			// this dialog after it is gone.
			mSearchControl?.StopSearch();
			DialogResult = false;

			// The notification is sent only when the dialog was opened for a new connection.
			if (!mIsConnect)
			{
				ConnectNotifyEvent?.Invoke(false);
			}

			Close();
		}

		private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Lets the user drag the window by its grid.
			DragMove();
		}

		/// <summary>
		/// Language
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuItem_Checked(object sender, RoutedEventArgs e)
		{
			// Checked can fire while InitializeComponent is still building the menu, before both
			// fields are assigned.
			if (uiMenuItemEnglish == null || uiMenuItemJapanese == null)
			{
				return;
			}

			var menuItem = sender as MenuItem;
			// Re-checking the language already in use does nothing.
			if ((menuItem?.Name == "uiMenuItemJapanese" && Framework.Instance.SettingsManager.ToolSettings.ToolSettingsGeneral.Language == Const.CultureJP)
				|| (menuItem?.Name == "uiMenuItemEnglish" && Framework.Instance.SettingsManager.ToolSettings.ToolSettingsGeneral.Language == Const.CultureUS))
			{
				return;
			}

			string language = menuItem?.Name == "uiMenuItemJapanese" ? Const.CultureJP : Const.CultureUS;

			// If the language change fails, the clicked item is unchecked again, so only the
			// language in use stays checked.
			if (!Framework.Instance.ChangeLanguage(language))
			{
				// Unchecking the clicked item raises MenuItem_Unchecked; the other item is still
				// checked, so the clicked one stays unchecked.
				menuItem.IsChecked = false;
				return;
			}

			// Unchecking the other item raises MenuItem_Unchecked, which leaves it unchecked
			// because the clicked item is checked.
			if (language == Const.CultureUS)
			{
				uiMenuItemJapanese.IsChecked = false;
			}
			else
			{
				uiMenuItemEnglish.IsChecked = false;
			}

			// Tab headers and grid column headers are resolved strings, so they are looked up
			// again in the new language.
			foreach (var tabItem in TabItemContentList)
			{
				tabItem.RenewTabHeader();
			}

			mSearchControl.ChangeLanguage();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Util.ShowHelp();
		}

		/// <summary>
		/// Keeps at least one language item checked: if the user unchecks the only checked item, it
		/// is checked again.
		/// </summary>
		private void MenuItem_Unchecked(object sender, RoutedEventArgs e)
		{
			if (!uiMenuItemEnglish.IsChecked && !uiMenuItemJapanese.IsChecked)
			{
				if (sender is MenuItem menuItem)
				{
					menuItem.IsChecked = true;
				}
			}
		}

		/// <summary>
		/// Input, Search両方
		/// </summary>
		public class TabItemContent : INotifyPropertyChanged
		{
			public string TitleGuideResource { get; set; }

			private string tabHeaderResource;
			public string TabHeaderResource
			{
				get
				{
					return tabHeaderResource;
				}
				set
				{
					// Setting the key resolves the header at once but raises no notification;
					// RenewTabHeader looks it up again and notifies after a language change.
					tabHeaderResource = value;
					TabHeader = Framework.GetString(tabHeaderResource);
				}
			}

			public string TabHeader { get; set; }

			public UserControl ContentUI { get; set; }

			public void RenewTabHeader()
			{
				TabHeader = Framework.GetString(TabHeaderResource); OnPropertyChanged("TabHeader");
			}

			public event PropertyChangedEventHandler PropertyChanged;
			protected virtual void OnPropertyChanged([CallerMemberName]string name = "")
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
