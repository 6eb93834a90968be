/*
 * Holds the input tab of the connect dialog, where the user picks Ethernet or USB, enters an IP
 * address or picks a COM port, and types an ID and password. Every edit handler calls
 * IsValidParameters, which sets whether the owner's connect button is enabled and, when valid,
 * copies the values into the owning ConnectDialog. On creation the last connection in the tool
 * history preselects the method and its IP or COM port. The COM list is one collection refilled in
 * place, and typing and pasting in the IP, ID and password boxes are filtered through Handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers;

namespace Welbetor.VZeroSettings.MainWindow
{
	/// <summary>
	/// InputControl.xaml の相互作用ロジック
	/// </summary>
	public partial class InputControl : UserControl
	{
		public string TitleGuide { get; set; }
		public string TabHeader { get; set; }
		public ConnectDialog OwnerDialog { get; set; }

		/// <summary>
		/// Indexes into ConnectComboBoxItems, which the constructor fills with Ether first and USB
		/// second; the two orders must match.
		/// </summary>
		public const int METHOD_INDEX_ETHER = 0;
		public const int METHOD_INDEX_USB = 1;
		private ObservableCollection<string> mPortsNames;

		/// <summary>
		/// The setter is private and used once in the constructor; afterwards the same instance is
		/// only cleared and refilled, so the combo box binding stays attached.
		/// </summary>
		public ObservableCollection<string> ComportNames
		{
			get { return mPortsNames; }
			private set { mPortsNames = value; }
		}
		public List<string> ConnectComboBoxItems { get; set; } = new List<string>();

		/// <summary>
		/// InputControl
		/// </summary>
		public InputControl(ConnectDialog owner)
		{
			InitializeComponent();
			OwnerDialog = owner;

			TitleGuide = "InputControl.TitleGuide";
			TabHeader = "InputControl.TabHeader";

			ConnectComboBoxItems.Add(Const.ConnectionMethodEther);
			ConnectComboBoxItems.Add(Const.ConnectionMethodUSB);

			// Ports must be listed before FindComListIndex runs below.
			ComportNames = GetComPorts();
			DataContext = this;

			// 前回との自動つなぎこみをする側では、前回の最後の一回の情報を取得し、
			// ここに表示を切り替える。

			Managers.SettingsManager.LastConnection lastConnect = Framework.Instance.CommunicationManager.ToolHistory.LastConnection;
			if (lastConnect != null)
			{
				// Any recorded type other than "USB" is treated as Ethernet.
				if (lastConnect.Type == "USB")
				{
					// USB
					uiConnection.SelectedIndex = METHOD_INDEX_USB;
					uiCom.SelectedIndex = FindComListIndex(lastConnect.USB.Com);
				}
				else
				{
					// Ethernetを最後に接続
					uiConnection.SelectedIndex = METHOD_INDEX_ETHER;
					uiIpAddress.Text = lastConnect.Ether.IP;
				}
			}

			Util.DeregisterSpaceKeyEvent(uiIpAddress);
			Util.DeregisterSpaceKeyEvent(uiUserID);
			Util.DeregisterSpaceKeyEvent(uiPassword);
		}

		/// <summary>
		/// 入力値の正当性の判断
		/// </summary>
		/// <returns>入力が正しい場合 = true</returns>
		public bool IsValidParameters()
		{
			var isValid = false;

			// 仕様
			// Linux の Password なので空文字はやめました。
			if (!string.IsNullOrEmpty(uiUserID.Text) && !string.IsNullOrEmpty(uiPassword.Password))
			{
				// For USB the target is the selected COM name, otherwise the IP text. For example,
				// USB with no port selected gives null, so the result is false even with ID and
				// password filled.
				var str = (uiConnection.SelectedValue.Equals(Const.ConnectionMethodUSB)) ? uiCom.SelectedItem as string : uiIpAddress.Text;
				isValid = !string.IsNullOrEmpty(str);

				if (isValid)
				{
					// ID, password and the connection target are copied to the owner only when
					// validation passes, so the owner keeps the last valid set.
					OwnerDialog.ID = uiUserID.Text;
					OwnerDialog.Password = uiPassword.Password;
					OwnerDialog.ConnectionMethod = (string)uiConnection.SelectedValue;
					OwnerDialog.IP = uiIpAddress.Text;
					OwnerDialog.DeviceName = uiCom.SelectedItem as string;
				}
			}

			return isValid;
		}

		/// <summary>
		/// 接続入力欄のComポート一覧からインデックスを返す
		/// </summary>
		/// <param name="comName">接続を行ったCom名</param>
		/// <returns>インデックス</returns>
		private int FindComListIndex(string comName)
		{
			// IndexOf gives -1 when the name is absent, and the result is null only if
			// ComportNames is unset. For example, "COM3" with ports [COM1, COM4] returns 0.
			var index = ComportNames?.IndexOf(comName);

			if (index != null && index != -1)
			{
				return index.Value;
			}

			//見つからないので初期の0番目を返す
			return 0;
		}

		/// <summary>
		/// コンポート情報を取得する
		/// </summary>
		/// <returns>コンポート一覧</returns>
		private ObservableCollection<string> GetComPorts()
		{
			var portsNames = SerialPort.GetPortNames();
			var portNameList = new ObservableCollection<string>();

			foreach (var port in portsNames)
			{
				portNameList.Add(port);
			}

			return portNameList;
		}

		/// <summary>
		/// The null checks cover events raised before the constructor assigns OwnerDialog.
		/// </summary>
		private void AnyText_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (OwnerDialog?.uiConnectButton != null)
			{
				OwnerDialog.uiConnectButton.IsEnabled = IsValidParameters();
			}
		}

		private void uiPassword_PasswordChanged(object sender, RoutedEventArgs e)
		{
			if (OwnerDialog?.uiConnectButton != null)
			{
				OwnerDialog.uiConnectButton.IsEnabled = IsValidParameters();
			}
		}

		/// <summary>
		/// 通信手段の変更時のイベントハンドラー。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void uiConnection_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// 接続ボタンの有効無効を更新する。
			OwnerDialog.uiConnectButton.IsEnabled = IsValidParameters();

			int? selected = (sender as ComboBox)?.SelectedIndex;

			// Only the field that matches the chosen method is editable.
			if (selected == METHOD_INDEX_ETHER)
			{
				uiIpAddress.IsEnabled = true;
				uiCom.IsEnabled = false;
			}
			else if (selected == METHOD_INDEX_USB)
			{
				uiIpAddress.IsEnabled = false;
				uiCom.IsEnabled = true;
			}
		}

		private void uiCom_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// 接続ボタンの有効無効を更新する。
			OwnerDialog.uiConnectButton.IsEnabled = IsValidParameters();
		}



		/// <summary>
		/// uiComのドロップダウンリストが開かれる前にCom
		/// ポートのリストを更新する。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void uiCom_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Com情報を更新する (バインドしている一覧は入れ替えずに中身を入れ直す)
			var selected = uiCom.SelectedItem;
			// Clearing the list drops the selection, so the item saved above is set again
			// afterwards.
			ComportNames.Clear();
			foreach (var port in GetComPorts())
			{
				ComportNames.Add(port);
			}
			uiCom.SelectedItem = selected;
		}

		/// <summary>
		/// Character filtering and paste checks live in Handler; each box has its own typing
		/// filter, while ID and password share the ASCII paste check.
		/// </summary>
		private void uiIpAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			Handler.PreviewIPTextInput(sender, e);
		}

		private void uiUserID_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			Handler.PreviewIDTextInput(sender, e);
		}

		private void uiPassword_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			Handler.PreviewPassTextInput(sender, e);
		}

		/// <summary>
		/// 貼り付けられたときにIPアドレスとして正しいか確認する。
		/// </summary>
		private void uiIpAddress_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Handler.ExecuteIPPaste(sender, e);
		}

		private void uiUserID_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Handler.ExecuteASCIIPaste(sender, e);
		}

		private void uiPassword_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Handler.ExecuteASCIIPaste(sender, e);
		}
	}
}
