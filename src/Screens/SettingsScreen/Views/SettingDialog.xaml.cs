using System.Windows;
using System.Windows.Input;

namespace Welbetor.VZeroSettings.Screens.SettingsScreen.Views
{
	/// <summary>
	/// SettingDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class SettingDialog : Window
	{
		public SettingDialog()
		{
			InitializeComponent();

			// Set Binding TARGET for soon to be created dynamic bindings
			this.DataContext = this;

			uiSerialNoValue.Text = Framework.Instance.SettingsManager.DeviceSettings.SerialNumber;
			// Empty when no local VZ_TAG setting exists, because ?. yields null.
			uiTagValue.Text = Framework.Instance.SettingsManager.FindSettingByIDLocal("VZ_TAG")?.Value;

      // The screen edits FileDeviceSettings, while the header shows the serial number from
      // DeviceSettings.
      SettingsScreen Screen = new SettingsScreen();

			//present file device settings to settings screen
			Screen.SetSettings(Framework.Instance.SettingsManager.FileDeviceSettings);

			Screen.Show();

			uiScreenBorder.Child = Screen;
			Screen.StartDialogMode(this);
		}
		private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Only the header grid calls this, and only on a left-button press.
			DragMove();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Commons.Util.ShowHelp();
		}
	}
}
