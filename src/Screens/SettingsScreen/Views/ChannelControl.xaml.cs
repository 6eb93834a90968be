/*
 * A per-channel settings control that binds to itself and turns user changes into notifications.
 * Unit toggles and type selection raise UpdateLimit, point-position selection raises UpdateSDP,
 * and the RJC switch raises UpdateRJC, each with an UpdateLimitEventArgs naming this channel.
 * Cycle selection goes straight to the owning InputAnalogControl instead. All four paths check the
 * flag set by SetEventEnable, so while it is false no listener or owner hears of changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using Welbetor.VZeroSettings.Commons;

namespace Welbetor.VZeroSettings.Screens.SettingsScreen.Views
{
	/// <summary>
	/// ChannelControl.xaml の相互作用ロジック
	/// </summary>
	public partial class ChannelControl : UserControl, INotifyPropertyChanged
	{

		/***** COMMON *****/
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// Starts outside edit mode, while IsRefMode starts true as its opposite.
		/// </summary>
		private bool mIsEditMode = false;
		public bool IsEditMode
		{
			set
			{
				mIsEditMode = value;
				OnPropertyChanged("IsEditMode");
			}
			get
			{
				return mIsEditMode;
			}
		}

		private bool mIsRefMode = true;
		public bool IsRefMode
		{
			set
			{
				mIsRefMode = value;
				OnPropertyChanged("IsRefMode");
			}
			get
			{
				return mIsRefMode;
			}
		}

		/// <summary>
		/// Computed on every read and never announced through PropertyChanged; false when
		/// Framework.Instance is null.
		/// </summary>
		public bool IsNotJpn => Framework.Instance?.CanUseFUnit() ?? false;


		/***** SPECIFIC *****/
		InputAnalogControl mOwner;
		int mChannel;
		/// <summary>
		/// These limits are plain auto-properties, so assigning them raises no PropertyChanged.
		/// </summary>
		public float RangeMaxUpperLimit { get; set; }
		public float RangeMaxLowerLimit { get; set; }
		public float RangeMinUpperLimit { get; set; }
		public float RangeMinLowerLimit { get; set; }
		public float ScaleMaxUpperLimit { get; set; }
		public float ScaleMaxLowerLimit { get; set; }
		public float ScaleMinUpperLimit { get; set; }
		public float ScaleMinLowerLimit { get; set; }

    public event EventHandler UpdateLimit;
    public event EventHandler UpdateSDP;
    public event EventHandler UpdateRJC;
    /// <summary>
    /// When false, the handlers below still build their arguments but raise nothing and skip the
    /// owner call.
    /// </summary>
    bool mEnableUpdateEvent = true;

    #region Constructor
    public ChannelControl(int ch, InputAnalogControl owner)
		{
			InitializeComponent();

			// Set Binding TARGET for soon to be created dynamic bindings
			this.DataContext = this;

			// Fields are set directly, bypassing the setters, so no PropertyChanged fires during
			// construction.
			mIsEditMode = false;
			mIsRefMode = true;

			mOwner = owner;
			mChannel = ch;
		}
		#endregion

		/// <summary>
		/// Returns early if the combo box is absent or has no selection, and the cast expects
		/// SelectedValue to hold an int. It assigns only when the value differs, so an equal value
		/// causes no selection change.
		/// </summary>
		public void ForceCycleChange(int newValue)
		{
			if(uiCycleForm == null || uiCycleForm.SelectedValue == null)
			{
				return;
			}
			if((int)(uiCycleForm.SelectedValue) != newValue)
			{
				uiCycleForm.SelectedValue = newValue;
			}
		}


		public void SetEventEnable(bool isEnable)
    {
			mEnableUpdateEvent = isEnable;
    }

		/// <summary>
		/// Both flags are always written together, so exactly one of them is true.
		/// </summary>
		public void SettingScreen_EditModeChanged(bool isEditMode)
		{
			IsEditMode = isEditMode;
			IsRefMode = !isEditMode;
		}

		#region Event Handlers
		private void uiUnitCOn_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			var toggleButton = sender as System.Windows.Controls.Primitives.ToggleButton;
			if (toggleButton != null)
			{
				// Handled stops the routed event from bubbling to parent elements.
				toggleButton.Tag = Const.UNIT_C;
				e.Handled = true;
			}
			var args = new UpdateLimitEventArgs() { Channel = mChannel, OriginalSender = sender as System.Windows.FrameworkElement };
			if(mEnableUpdateEvent)
			{
				UpdateLimit?.Invoke(this, args);
			}
		}
		private void uiUnitFOn_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			var toggleButton = sender as System.Windows.Controls.Primitives.ToggleButton;
			if (toggleButton != null)
			{
				// Keeps the two unit toggles opposite: checking this one unchecks uiUnitCOn, and
				// otherwise uiUnitCOn is checked again.
				if (toggleButton.IsChecked == true)
				{
					if (uiUnitCOn != null)
					{
						uiUnitCOn.IsChecked = false;
					}
					e.Handled = true;
				}
				else
				{
					if (uiUnitCOn != null)
					{
						uiUnitCOn.IsChecked = true;
					}
					e.Handled = true;
				}
			}
			var args = new UpdateLimitEventArgs() { Channel = mChannel, OriginalSender = sender as System.Windows.FrameworkElement };
			if(mEnableUpdateEvent)
			{
				UpdateLimit?.Invoke(this, args);
			}
		}

    private void uiCycleForm_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // A selection change can add nothing, for example when the selection is cleared, and
      // AddedItems[0] would then throw.
      if (e.AddedItems.Count == 0)
      {
        return;
      }
      // Items are expected to be KeyValuePair<int, string>, and only the Key reaches the owner.
      var currentItem = (System.Collections.Generic.KeyValuePair<int, string>)e.AddedItems[0];
      if (mEnableUpdateEvent)
      {
        mOwner.PropagateCycleChange(this, currentItem.Key);
      }
    }



    private void uiTypeForm_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var args = new UpdateLimitEventArgs() { Channel = mChannel, OriginalSender = sender as System.Windows.FrameworkElement };
			if(mEnableUpdateEvent)
			{
				UpdateLimit?.Invoke(this, args);
			}
		}

    private void uiChTagForm_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      // Input filtering is handed entirely to the shared handler.
      Welbetor.VZeroSettings.Commons.Handler.PreviewUnicodeTextInput(sender, e);
    }

    private void uiPointPosForm_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Unlike the unit and type handlers, this one fills OriginalEvent, so listeners can read the
      // selection change.
      var args = new UpdateLimitEventArgs() { Channel = mChannel, OriginalSender = sender as System.Windows.FrameworkElement, OriginalEvent = e };
      if (mEnableUpdateEvent)
      {
        UpdateSDP?.Invoke(this, args);
      }
    }

    private void uiRJCForm_IsOnChanged(object sender, EventArgs e)
    {
      // The raw IsOnChanged arguments go along as OriginalEvent for UpdateRJC listeners.
      var args = new UpdateLimitEventArgs() { Channel = mChannel, OriginalSender = sender as System.Windows.FrameworkElement, OriginalEvent = e };
      if (mEnableUpdateEvent)
      {
        UpdateRJC?.Invoke(this, args);
      }
    }
    #endregion
  }
}
