/*
 * Holds the search tab of the connect dialog, which lists devices reported by the framework's
 * DeviceSearcher and lets the user pick one to reach over Ethernet. StartSearch hooks ListUpdate
 * to SearchResultUpdated and starts the searcher; StopSearch ends it and unhooks the handler. Each
 * update rebuilds the grid rows on the UI thread and disables connect until a row is chosen again.
 * Choosing a row writes the method and IP into the owning dialog, and Enter in the grid calls its
 * Connect.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers;

namespace Welbetor.VZeroSettings.MainWindow
{
	/// <summary>
	/// SearchControl.xaml の相互作用ロジック
	/// </summary>
	public partial class SearchControl : UserControl
	{
		public string TitleGuide { get; set; }
		public string TabHeader { get; set; }
		public ConnectDialog OwnerDialog { get; set; }
		public string SelectedIP { get; set; }

		/// <summary>
		/// One reused list; each update clears and refills it while it is detached from the grid.
		/// </summary>
		private FastObservableCollection<ConnectTargetItem> mConnectTargetList = new FastObservableCollection<ConnectTargetItem>();
		private Object mLock = new Object();

		public SearchControl()
		{
			InitializeComponent();

			TitleGuide = "SearchControl.TitleGuide";
			TabHeader = "SearchControl.TabHeader";

			Initialize();
		}

		/// <summary>
		/// Each call adds one handler, so StopSearch must run between calls or ListUpdate would run
		/// more than once per update.
		/// </summary>
		public void StartSearch()
		{
			// 空白行を選択として保持している可能性があるので、初期化しておく。
			uiConnectDataGrid.SelectedIndex = -1;

			// Deviceの読み込みを開始する。
			Framework.Instance.TaskManager.DeviceSearcher.SearchResultUpdated += ListUpdate;
			Framework.Instance.TaskManager.DeviceSearcher.Start();
		}

		public void StopSearch()
		{
			Framework.Instance.TaskManager.DeviceSearcher.End();

			//イベント解除
			Framework.Instance.TaskManager.DeviceSearcher.SearchResultUpdated -= ListUpdate;
		}

		/// <summary>
		/// 言語を変更する。
		/// </summary>
		public void ChangeLanguage()
		{
			// The indexes assume the markup's column order IP, Tag, Serial, Time.
			uiConnectDataGrid.Columns[0].Header = Framework.GetString("SearchControl.ColumnHeader.IP");
			uiConnectDataGrid.Columns[1].Header = Framework.GetString("SearchControl.ColumnHeader.Tag");
			uiConnectDataGrid.Columns[2].Header = Framework.GetString("SearchControl.ColumnHeader.Serial");
			uiConnectDataGrid.Columns[3].Header = Framework.GetString("SearchControl.ColumnHeader.Time");
		}

		private void Initialize()
		{
		}

		private void ListUpdate(object sender, EventArgs eventArgs)
		{
			// Invoke runs the rebuild on this control's dispatcher and waits, so updates raised on
			// another thread can touch the grid.
			this.Dispatcher.Invoke(new Action(() =>
			{
				// A rebuild drops any row selection, so connect stays disabled until the user
				// selects again.
				OwnerDialog.uiConnectButton.IsEnabled = false;
				uiConnectDataGrid.DataContext = null;

				mConnectTargetList.Clear();

				//Locale反映
				var outputCulture = new CultureInfo(Const.CultureJP, false);
				if (Framework.Instance.SettingsManager.ToolSettings.ToolSettingsGeneral.Language == Const.CultureUS)
				{
					outputCulture = new CultureInfo(Const.CultureUS);
				}

				foreach (var device in Framework.Instance.TaskManager.DeviceSearcher.DeviceSearchResultList)
				{
					// Null entries in the result list are skipped.
					if (device != null)
					{
						var item = new ConnectTargetItem()
						{
							Tag = device.Tag,
							IPAddress = device.IP,
							SerialNum = device.Serial,
							LastAccess = device.LastUpdate.ToString("F", outputCulture)
						};
						mConnectTargetList.Add(item);
					}
				}

				uiConnectDataGrid.DataContext = mConnectTargetList;
			}));
		}

		private void uiConnectDataGrid_SelectionChanged(object sender, RoutedEventArgs e)
		{
			// 選択を行っていない場合は、-1になるので、その時は接続を無効化する。
			if ((sender as DataGrid)?.SelectedIndex != -1)
			{
				// このイベントはCopyコマンドでも呼ばれるので注意。
				var selected = (ConnectTargetItem)uiConnectDataGrid.Items[uiConnectDataGrid.SelectedIndex];
				// Only Ethernet can be chosen from this tab.
				SelectedIP = selected.IPAddress;
				OwnerDialog.ConnectionMethod = Const.ConnectionMethodEther;
				OwnerDialog.IP = SelectedIP;

				OwnerDialog.SetConnectButtonEnable(true);
			}
			else
			{
				OwnerDialog.SetConnectButtonEnable(false);
			}

			// Marked handled so this selection change does not bubble up to the dialog's
			// TabControl_SelectionChanged.
			e.Handled = true;
		}

		private void uiConnectDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// エンターキーで接続が可能にする
			if (e.Key == Key.Enter)
			{
				// Since the search tab is active, Connect first asks for a password.
				OwnerDialog.Connect();

				e.Handled = true;
			}
		}
	}
}
