/*
 * Hosts the device settings screen: it builds one InputFieldItem per setting (communication, time
 * sync and each analog channel's fields) and keeps enablement, value ranges and decimal scaling in
 * step as the user edits. Child controls raise UpdateLimit, UpdateSDP and UpdateRJC events, which
 * feed UpdateLimit, UpdateNumLimit and the SDP rescaling helpers; these read and write fields
 * through InputFields lookups by ItemID. mTemporaryRangeDic holds per-field numeric limits that
 * ValidateAllNum prefers over the limits carried by each field's settings. Show loads device
 * values into view mode, EditButton_Click enters edit mode, and ApplyButton_Click validates, sends
 * the values to the device on a worker thread, then compares and logs the result or sends the user
 * home when a reconnect is needed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Threading.Tasks;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.ScreenManager;
using Welbetor.VZeroSettings.Managers.TaskManager;

namespace Welbetor.VZeroSettings.Screens.SettingsScreen.Views
{
    /// <summary>
    /// SettingsScreen.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingsScreen : UserControl, INotifyPropertyChanged, Managers.ScreenManager.IScreen, ISettingsHost
    {
        private CommControl mCommView;
        private TimeSyncControl mTimeSyncView;
        private InputAnalogControl mInputAnalogView;

        /// <summary>
        /// Raised with the property name so the XAML bindings, which use this control as
        /// DataContext, re-read the mode flags.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Every editable field on the screen, in build order: the communication fields, the time
        /// sync type, then one block per channel. Lookups by ItemID use List.Find, so when an ID
        /// appears more than once (RE_SAMP is added once per channel) the first channel's entry is
        /// the one returned.
        /// </summary>
        public List<InputFieldItem> InputFields { get; set; }

        /// <summary>
        /// Device settings that RefreshAllValue and RestoreDeviceSettings read when they load
        /// values into the fields.
        /// </summary>
        public List<Managers.SettingsManager.Settings> DataSource { get; set; }

        private bool mIsEditMode;
        /// <summary>
        /// Edit, reference and confirm are mutually exclusive: each of the three setters sets its
        /// own flag, clears the other two, and raises change notifications for all three so every
        /// binding sees a consistent state.
        /// </summary>
        public bool IsEditMode
        {
            get { return mIsEditMode; }
            set
            {
                mIsEditMode = true;
                mIsRefMode = false;
                mIsConfirmMode = false;
                OnPropertyChanged(nameof(IsConfirmMode));
                OnPropertyChanged(nameof(IsEditMode));
                OnPropertyChanged(nameof(IsRefMode));
            }
        }

        private bool mIsRefMode;
        /// <summary>
        /// Entering reference (view) mode also re-enables the left menu, which EditButton_Click
        /// disables when the screen is not inside a dialog.
        /// </summary>
        public bool IsRefMode
        {
            get { return mIsRefMode; }
            set
            {
                Framework.Instance.ScreenManager.ChangeLeftMenuEnable(true);
                mIsEditMode = false;
                mIsRefMode = true;
                mIsConfirmMode = false;
                OnPropertyChanged(nameof(IsConfirmMode));
                OnPropertyChanged(nameof(IsEditMode));
                OnPropertyChanged(nameof(IsRefMode));
            }
        }

        private bool mIsConfirmMode;
        public bool IsConfirmMode
        {
            get { return mIsConfirmMode; }
            set
            {
                mIsEditMode = false;
                mIsRefMode = false;
                mIsConfirmMode = true;
                OnPropertyChanged(nameof(IsConfirmMode));
                OnPropertyChanged(nameof(IsEditMode));
                OnPropertyChanged(nameof(IsRefMode));
            }
        }

        private bool mIsDialogMode;
        /// <summary>
        /// True while the screen is hosted by a SettingDialog; it is set by StartDialogMode and is
        /// independent of the three exclusive modes.
        /// </summary>
        public bool IsDialogMode
        {
            get { return mIsDialogMode; }
            set
            {
                mIsDialogMode = value;
                OnPropertyChanged(nameof(IsDialogMode));
            }
        }
        /// <summary>
        /// The dialog set by StartDialogMode; null means the screen is used as a normal page, and
        /// ApplyButton_Click and EditButton_Click branch on this.
        /// </summary>
        private SettingDialog mOwnerDialog;

        public CommControl CommView { get { return mCommView; } }
        public TimeSyncControl TimeSyncView { get { return mTimeSyncView; } }
        public InputAnalogControl InputAnalogView { get { return mInputAnalogView; } }


        /// <summary>
        /// DataContext must point at this instance before the bindings resolve, and
        /// InitializeControls then creates the child views into uiView, which comes from
        /// InitializeComponent.
        /// </summary>
        public SettingsScreen()
        {
            InitializeComponent();
            this.DataContext = this;
            InitializeControls();
        }

        public delegate void EditModeNotifyEventHandler(bool isEditMode);
        /// <summary>
        /// Subscribed by the three child views in InitializeControls; each mode change is followed
        /// by an explicit Invoke so the children switch between display and input controls.
        /// </summary>
        public event EditModeNotifyEventHandler EditModeNotifyEvent;

        /// <summary>
        /// Per-field numeric limits keyed by ItemID, filled by UpdateNumLimit and
        /// UpdateLimitsBySDP. Entries are only added or overwritten, never removed, so once a
        /// channel has entries ValidateAllNum keeps checking it against them.
        /// </summary>
        private Dictionary<string, TemporaryRange> mTemporaryRangeDic = new Dictionary<string, TemporaryRange>();
        private class TemporaryRange
        {
            public decimal UpperLimit { get; set; }
            public decimal LowerLimit { get; set; }
        }

        /// <summary>
        /// Fixed bounds: the averaging tap count must be 2 to 100, and scaling and bias values are
        /// ±99999 before being scaled by the channel's decimal point position.
        /// </summary>
        private class Const
        {
            public const int AVE_TAP_UPPER_LIMIT = 100;
            public const int AVE_TAP_LOWER_LIMIT = 2;

            public readonly static decimal SCALE_UPPER_LIMIT = 99999;
            public readonly static decimal SCALE_LOWER_LIMIT = -99999;
        }

        /// <summary>
        /// スクロール
        /// </summary>
        /// <param name="index"></param>
        public void Scroll(int index)
        {
            // Scrolls to a section by offset: 0 is the top, 1 goes past the date header, 2 past
            // the communication view, 3 past communication plus time sync. Any other index leaves
            // y at 0 and scrolls to the top.
            var y = 0.0;
            switch (index)
            {
                case 0:
                    y = 0;
                    break;
                case 1:
                    y = uiDate.ActualHeight;
                    break;
                case 2:
                    y = CommView.ActualHeight;
                    break;
                case 3:
                    y = CommView.ActualHeight + TimeSyncView.ActualHeight;
                    break;
                default:
                    break;
            }

            uiScrollViewer.ScrollToVerticalOffset(y);
        }

        /// <summary>
        /// Replaces the data source and tells the analog view its source changed; the fields are
        /// not refreshed here, which happens in Show or RefreshAllValue.
        /// </summary>
        public void SetSettings(Managers.SettingsManager.DeviceSettings settings)
        {
            this.DataSource = null;
            this.DataSource = settings.Settings;
            mInputAnalogView.SourceChanged();

        }

        /// <summary>
        /// Puts the screen straight into edit mode inside a dialog. The left menu is not disabled
        /// here, unlike EditButton_Click for a non-dialog screen.
        /// </summary>
        public void StartDialogMode(SettingDialog owner)
        {
            this.IsDialogMode = true;
            this.IsEditMode = true;
            mOwnerDialog = owner;
            EditModeNotifyEvent?.Invoke(IsEditMode);
        }

        /// <summary>
        /// Builds the child views and the field list. It runs once from the constructor, so each
        /// handler below is subscribed exactly once per screen.
        /// </summary>
        private void InitializeControls()
        {
            // 初期化
            mIsEditMode = false;    // 表示モードに
            // Backing fields are set directly, so no change notification is raised here; Show
            // later sets IsRefMode through the property.
            mIsRefMode = true;

            // オブジェクト生成
            mCommView = new CommControl(this);
            // Child views are stacked in uiView in this order, which is the order Scroll relies on
            // when it sums their heights.
            this.uiView.Children.Add(mCommView);
            this.EditModeNotifyEvent += mCommView.SettingScreen_EditModeChanged;
            mCommView.UpdateLimit += UpdateLimitInputHappen;

            mTimeSyncView = new TimeSyncControl();
            this.uiView.Children.Add(mTimeSyncView);
            this.EditModeNotifyEvent += mTimeSyncView.SettingScreen_EditModeChanged;

            mInputAnalogView = new InputAnalogControl();
            this.uiView.Children.Add(mInputAnalogView);
            this.EditModeNotifyEvent += mInputAnalogView.SettingScreen_EditModeChanged;


            // Each channel view raises UpdateLimit for type or unit changes, UpdateSDP for decimal
            // point changes and UpdateRJC for the RJC switch; ChannelControlList is indexed from 0
            // while channel numbers start at 1.
            for (int i = 0; i < Commons.Const.ChannelMax; i++)
            {
                var chView = mInputAnalogView.ChannelControlList[i];
                chView.UpdateLimit += UpdateLimitInputHappen;
                chView.UpdateSDP += UpdateSDPHappen;
                chView.UpdateRJC += UpdateRJCHappen;
            }

            // UIControl リスト生成
            // IP_ADDR1~がポートによって、再設定になった場合は
            // 表示上は全ポートの設定が変わってしまうので、SettingUpdater側で
            // 対象を書き換える
            InputFields = new List<InputFieldItem>()
            {
                new InputFieldItem(mCommView.uiTagValue, mCommView.uiTagInput, mCommView.uiTagLabel, mCommView.uiTagDeli, mCommView.uiTagError, "VZ_TAG", InputFieldItem.ValidMode.UNICODE),
                new InputFieldItem(mCommView.uiUserIDValue, mCommView.uiUserIDInput, mCommView.uiUserIDLabel, mCommView.uiUserIDDeli, mCommView.uiUserIDError, "USER_ID", InputFieldItem.ValidMode.ASCII),
                new InputFieldItem(mCommView.uiPassValue, mCommView.uiPassInput, mCommView.uiPassLabel, mCommView.uiPassDeli, mCommView.uiPassError, "PASSWORD", InputFieldItem.ValidMode.ASCII),
                new InputFieldItem(mCommView.uiIP1Value, mCommView.uiIP1Input, mCommView.uiIP1Label, mCommView.uiIP1Deli, mCommView.uiIP1Error, "IP_ADDR1_P1", InputFieldItem.ValidMode.IP),
                new InputFieldItem(mCommView.uiSubNetValue, mCommView.uiSubNetInput, mCommView.uiSubNetLabel, mCommView.uiSubNetDeli, mCommView.uiSubNetError, "SUBNET1", InputFieldItem.ValidMode.IP),
                new InputFieldItem(mCommView.uiGateValue, mCommView.uiGateInput, mCommView.uiGateLabel, mCommView.uiGateDeli, mCommView.uiGateError, "DEF_GATEWAY1", InputFieldItem.ValidMode.IP),
                new InputFieldItem(mCommView.uiPermValue, mCommView.uiPermInput, mCommView.uiPermLabel, mCommView.uiPermDeli, mCommView.uiPermError, "PMTIP_MODE", InputFieldItem.ValidMode.DROPDOWN),
                new InputFieldItem(mCommView.uiPermIP1Value, mCommView.uiPermIP1Input, mCommView.uiPermIP1Label, mCommView.uiPermIP1Deli, mCommView.uiPermIP1Error, "PMTIP1_IP1", InputFieldItem.ValidMode.IP),
                new InputFieldItem(mCommView.uiPermIP2Value, mCommView.uiPermIP2Input, mCommView.uiPermIP2Label, mCommView.uiPermIP2Deli, mCommView.uiPermIP2Error, "PMTIP2_IP1", InputFieldItem.ValidMode.IP),
                new InputFieldItem(mCommView.uiPermMac1Value, mCommView.uiPermMac1Input, mCommView.uiPermMac1Label, mCommView.uiPermMac1Deli, mCommView.uiPermMac1Error, "PMTIP1_MAC1", InputFieldItem.ValidMode.MAC),
                new InputFieldItem(mCommView.uiPermMac2Value, mCommView.uiPermMac2Input, mCommView.uiPermMac2Label, mCommView.uiPermMac2Deli, mCommView.uiPermMac2Error, "PMTIP2_MAC1", InputFieldItem.ValidMode.MAC),

                new InputFieldItem(mCommView.uiDhcpValue, mCommView.uiDhcpInput, mCommView.uiDhcpLabel, mCommView.uiDhcpDeli, mCommView.uiDhcpError, "DHCP", InputFieldItem.ValidMode.ONOFF),
                new InputFieldItem(mCommView.uiPortNumValue, mCommView.uiPortNumInput, mCommView.uiPortNumLabel, mCommView.uiPortNumDeli, mCommView.uiPortNumError, "SET_PORT", InputFieldItem.ValidMode.NUMBER),
                new InputFieldItem(mCommView.uiFirmUpdValue, mCommView.uiFirmUpdInput, mCommView.uiFirmUpdLabel, mCommView.uiFirmUpdDeli, mCommView.uiFirmUpdError, "ETHER_FRM_UPD", InputFieldItem.ValidMode.ONOFF),
                new InputFieldItem(mCommView.uiUsbTypeCValue, mCommView.uiUsbTypeCInput, mCommView.uiUsbTypeCLabel, mCommView.uiUsbTypeCDeli, mCommView.uiUsbTypeCError, "USB_TYPEC", InputFieldItem.ValidMode.ONOFF),
                new InputFieldItem(mTimeSyncView.uiTypeValue, mTimeSyncView.uiTypeInput, mTimeSyncView.uiTypeLabel, mTimeSyncView.uiTypeDeli, mTimeSyncView.uiTypeError, "CNNT_TYPE", InputFieldItem.ValidMode.DROPDOWN),
            };

            // チャネル分繰り返し
            for (int ch = 1; ch <= Commons.Const.ChannelMax; ch++)
            {
                // "IN_" "UNIT_" "RH_" "RL_" "SH_" "RL_" "SDP_" "BSL_" "FREQ_FLT_" "FREQ_" "RE_SAMP" "AVE_FLT_" "AVE_TAP_" "IIR_FLT_" "IIR_WGT_" "BIAS_" "RJC_"
                //            "VZ_TAG", CH1_TAG が対象項目
                string chName = $"CH{ch}";
                var chView = mInputAnalogView.ChannelControlList[ch - 1];

                // Each channel adds 19 fields whose IDs end in CHn, except RE_SAMP, which carries
                // no channel suffix and so repeats for every channel.
                var fields = new List<InputFieldItem>()
                {
                    new InputFieldItem(chView.uiChTagValue, chView.uiChTagForm, chView.uiChTagLabel, chView.uiChTagDeli, chView.uiChTagError, $"{chName}_TAG", InputFieldItem.ValidMode.UNICODE),
                    new InputFieldItem(chView.uiTypeValue, chView.uiTypeForm, chView.uiTypeLabel, chView.uiTypeDeli, chView.uiTypeError, $"IN_{chName}", InputFieldItem.ValidMode.DROPDOWN),
                    new InputFieldItem(chView.uiUnitValue, chView.uiUnitCOn, chView.uiUnitLabel, chView.uiUnitDeli, chView.uiUnitError, $"UNIT_{chName}", InputFieldItem.ValidMode.TOGGLEBUTTON),
                    new InputFieldItem(chView.uiRangeMaxValue, chView.uiRangeMaxForm, chView.uiRangeMaxLabel, chView.uiRangeMaxDeli, chView.uiRangeMaxError, $"RH_{chName}", InputFieldItem.ValidMode.NUMBER),
                    new InputFieldItem(chView.uiRangeMinValue, chView.uiRangeMinForm, chView.uiRangeMinLabel, chView.uiRangeMinDeli, chView.uiRangeMinError, $"RL_{chName}", InputFieldItem.ValidMode.NUMBER),
                    new InputFieldItem(chView.uiScaleMaxValue, chView.uiScaleMaxForm, chView.uiScaleMaxLabel, chView.uiScaleMaxDeli, chView.uiScaleMaxError, $"SH_{chName}", InputFieldItem.ValidMode.NUMBER),
                    new InputFieldItem(chView.uiScaleMinValue, chView.uiScaleMinForm, chView.uiScaleMinLabel, chView.uiScaleMinDeli, chView.uiScaleMinError, $"SL_{chName}", InputFieldItem.ValidMode.NUMBER),
                    new InputFieldItem(chView.uiPointPosValue, chView.uiPointPosForm, chView.uiPointPosLabel, chView.uiPointPosDeli, chView.uiPointPosError, $"SDP_{chName}", InputFieldItem.ValidMode.DROPDOWN),
                    new InputFieldItem(chView.uiBurnoutValue, chView.uiBurnoutForm, chView.uiBurnoutLabel, chView.uiBurnoutDeli, chView.uiBurnoutError, $"BSL_{chName}", InputFieldItem.ValidMode.DROPDOWN),
                    new InputFieldItem(chView.uiRemoveFreqValue, chView.uiRemoveFreqForm, chView.uiRemoveFreqLabel, chView.uiRemoveFreqDeli, chView.uiRemoveFreqError, $"FREQ_FLT_{chName}", InputFieldItem.ValidMode.ONOFF),
                    new InputFieldItem(chView.uiSetFreqValue, chView.uiSetFreqForm, chView.uiSetFreqLabel, chView.uiSetFreqDeli, chView.uiSetFreqError, $"FREQ_{chName}", InputFieldItem.ValidMode.DROPDOWN),
                    new InputFieldItem(chView.uiCycleValue, chView.uiCycleForm, chView.uiCycleLabel, chView.uiCycleDeli, chView.uiCycleError, "RE_SAMP", InputFieldItem.ValidMode.DROPDOWN),
                    new InputFieldItem(chView.uiAveFilterValue, chView.uiAveFilterForm, chView.uiAveFilterLabel, chView.uiAveFilterDeli, chView.uiAveFilterError, $"AVE_FLT_{chName}", InputFieldItem.ValidMode.ONOFF),
                    new InputFieldItem(chView.uiAveTimesValue, chView.uiAveTimesForm, chView.uiAveTimesLabel, chView.uiAveTimesDeli, chView.uiAveTimesError, $"AVE_TAP_{chName}", InputFieldItem.ValidMode.NUMBER),
                    new InputFieldItem(chView.uiFirstFilterValue, chView.uiFirstFilterForm, chView.uiFirstFilterLabel, chView.uiFirstFilterDeli, chView.uiFirstFilterError, $"IIR_FLT_{chName}", InputFieldItem.ValidMode.ONOFF),
                    new InputFieldItem(chView.uiTimeConstantValue, chView.uiTimeConstantForm, chView.uiTimeConstantLabel, chView.uiTimeConstantDeli, chView.uiTimeConstantError, $"IIR_WGT_{chName}", InputFieldItem.ValidMode.NUMBER),
                    new InputFieldItem(chView.uiBiasValue, chView.uiBiasForm, chView.uiBiasLabel, chView.uiBiasDeli, chView.uiBiasError, $"BIAS_{chName}", InputFieldItem.ValidMode.NUMBER),
                    new InputFieldItem(chView.uiRJCValue, chView.uiRJCForm, chView.uiRJCLabel, chView.uiRJCDeli, chView.uiRJCError, $"RJC_{chName}", InputFieldItem.ValidMode.ONOFF),
                    new InputFieldItem(chView.uiERJCValue, chView.uiERJCForm, chView.uiERJCLabel, chView.uiERJCDeli, chView.uiERJCError, $"ERJC_{chName}", InputFieldItem.ValidMode.NUMBER),
                };

                // Only channel fields get Ch set; ValidateAllNum and Log treat Ch == 0 as a field
                // that does not belong to a channel.
                foreach (var f in fields)
                {
                    f.Ch = ch;
                }

                this.InputFields.AddRange(fields);
            }
            // TextBox inputs have space key entry deregistered so pasted or typed spaces do not
            // reach the value.
            foreach (var field in InputFields)
            {
                // ペーストによるスペース入力を抑制
                if (field.EditModeControl is TextBox)
                {
                    Util.DeregisterSpaceKeyEvent(field.EditModeControl);
                }
            }

            // Every NUMBER field is assumed to use a TextBox as its edit control; the cast here
            // and in the float helpers depends on that.
            foreach (var field in InputFields)
            {
                if (field.Mode == InputFieldItem.ValidMode.NUMBER)
                {
                    ((TextBox)field.EditModeControl).LostFocus += FloatField_LostFocus;
                }
            }
        }

        /// <summary>
        /// When a numeric box loses focus, its text is adjusted to the field's decimal point
        /// position and, for float string targets, reformatted through SetFloatFieldValue, which
        /// leaves the text alone when it does not parse.
        /// </summary>
        private void FloatField_LostFocus(object sender, RoutedEventArgs e)
        {
            var target = this.InputFields.Find((n) => n.EditModeControl == sender);
            if (target == null)
                return;

            var sdp = GetFieldSdp(target);
            target.AdjustText(sdp);

            if (target.IsFloatStringTarget())
            {
                SetFloatFieldValue(target.ItemID, sdp);
            }
        }

        /// <summary>
        /// Chooses the decimal point position used to format and validate a field. Range fields
        /// (RL/RH) use the selected range's PointPosition, AVE_TAP is always an integer (0), and
        /// every other field asks SettingsUpdater, passing the channel's SDP selection as the
        /// default. For non-channel fields Ch is 0, so GetSdp looks up SDP_CH0, finds nothing and
        /// passes 0.
        /// </summary>
        private int GetFieldSdp(InputFieldItem field)
        {
            var ch = field.Ch;
            string chName = "CH" + ch.ToString();
            var sdp = GetSdp(ch);

            if (field.ItemID == "RL_" + chName || field.ItemID == "RH_" + chName)
            {
                sdp = GetRange(ch).PointPosition;
            }
            else if (field.ItemID == "AVE_TAP_" + chName)
            {
                sdp = 0;
            }
            else
            {
                sdp = Framework.Instance.TaskManager.SettingsUpdater.GetSdp(ch, field.ItemID, GetSdp(ch));
            }

            return sdp;
        }

        /// <summary>
        /// Recomputes which fields may be edited from the current input values; it runs after every
        /// limit-affecting change, on Show and on Cancel.
        /// </summary>
        private void UpdateLimit()
        {
            // ネットワーク項目
            SetFieldEnable("PMTIP1_IP1", false);
            // All four permitted-host fields start disabled; PMTIP_MODE then re-enables one pair.
            SetFieldEnable("PMTIP2_IP1", false);
            SetFieldEnable("PMTIP1_MAC1", false);
            SetFieldEnable("PMTIP2_MAC1", false);


            // PMTIP_MODE "1" enables the IP pair, "2" enables the MAC pair. The disabled pair is
            // reloaded from the device data, so edits to fields that become disabled are
            // discarded; any other mode reloads all four.
            var value = FindFieldValueForLimit("PMTIP_MODE");
            if (value == "1")
            {
                SetFieldEnable("PMTIP1_IP1", true);
                SetFieldEnable("PMTIP2_IP1", true);
                RestoreDeviceSettings("PMTIP1_MAC1");
                RestoreDeviceSettings("PMTIP2_MAC1");
            }
            else if (value == "2")
            {
                SetFieldEnable("PMTIP1_MAC1", true);
                SetFieldEnable("PMTIP2_MAC1", true);
                RestoreDeviceSettings("PMTIP1_IP1");
                RestoreDeviceSettings("PMTIP2_IP1");
            }
            else
            {
                RestoreDeviceSettings("PMTIP1_IP1");
                RestoreDeviceSettings("PMTIP2_IP1");
                RestoreDeviceSettings("PMTIP1_MAC1");
                RestoreDeviceSettings("PMTIP2_MAC1");
            }

            // チャネル項目
            for (int i = 1; i <= Commons.Const.ChannelMax; i++)
            {
                var chName = $"CH{i}";
                // レンジ
                // 入力信号 単位 省略

                // 参照対象を取得
                // 有る場合は取得
                var typeStr = FindFieldValueForLimit($"IN_{chName}");
                // A channel with no input type selected keeps its previous enablement for every
                // field below.
                if (typeStr == string.Empty)
                    continue;


                // The IN_ value is parsed as an integer key into SIGNAL_RANGE_DIC to get the
                // signal type that drives the rules below.
                InputSignalType typeInfo = Commons.Const.SIGNAL_RANGE_DIC[int.Parse(typeStr)];

                // The unit toggle is editable only for temperature inputs, since only those have a
                // separate range per unit (see GetRange).
                if (InputSignalType.IsTemperatureInput(typeInfo))
                {
                    this.mInputAnalogView.ChannelControlList[i - 1].uiUnitForm.IsEnabled = true;
                }
                else
                {
                    this.mInputAnalogView.ChannelControlList[i - 1].uiUnitForm.IsEnabled = false;
                }


                if (typeInfo.SType == InputSignalType.SignalType.TC)
                {
                    // TC RJC/ERJC 表示ON
                    var rjcControl = this.GetFieldItem($"RJC_{chName}")?.EditModeControl as Resources.Controls.ToggleSwitch;
                    SetFieldEnable($"RJC_{chName}", true);
                    // For thermocouple input, ERJC is editable only when the RJC switch is off;
                    // UpdateRJCHappen applies the same rule when the switch is toggled.
                    SetFieldEnable($"ERJC_{chName}", rjcControl.IsOn.Equals(false));
                }
                else
                {
                    // TC以外 RJC/ERJC 表示OFF
                    SetFieldEnable($"RJC_{chName}", false);
                    SetFieldEnable($"ERJC_{chName}", false);
                }

                // Scaling (SH/SL) and the decimal point selector are editable only for voltage,
                // resistance and universal inputs.
                if (IsVoltageOhmInput(typeInfo))
                {
                    // 電圧/抵抗入力 スケーリング 操作可
                    SetFieldEnable($"SH_{chName}", true);
                    SetFieldEnable($"SL_{chName}", true);
                    SetFieldEnable($"SDP_{chName}", true);
                }
                else
                {
                    // 上記以外 操作不可
                    SetFieldEnable($"SH_{chName}", false);
                    SetFieldEnable($"SL_{chName}", false);
                    SetFieldEnable($"SDP_{chName}", false);
                }
            }
        }

        /// <summary>
        /// Rebuilds the temporary limits for one channel. It returns early when no input type is
        /// selected, so no entries are created for that channel. RH and RL share the range's
        /// limits, SH, SL and BIAS get the scale limits adjusted for the current SDP, and AVE_TAP
        /// gets 2 to 100.
        /// </summary>
        private void UpdateNumLimit(int ch)
        {
            string chName = $"CH{ch}";
            var range = GetRange(ch);
            if (range == null)
                return;

            List<string> idList = new List<string> { $"RH_{chName}", $"RL_{chName}", $"SH_{chName}", $"SL_{chName}", $"BIAS_{chName}", $"AVE_TAP_{chName}" };

            foreach (var id in idList)
            {
                // The six entries are created on first use so the indexers below cannot throw;
                // UpdateLimitsBySDP relies on the SH entry existing to know the channel is ready.
                if (!mTemporaryRangeDic.ContainsKey(id))
                    mTemporaryRangeDic.Add(id, new TemporaryRange());
            }

            var sdp = GetSdp(ch);
            mTemporaryRangeDic[$"RH_{chName}"].UpperLimit = range.UpperLimitF;
            mTemporaryRangeDic[$"RH_{chName}"].LowerLimit = range.LowerLimitF;
            mTemporaryRangeDic[$"RL_{chName}"].UpperLimit = range.UpperLimitF;
            mTemporaryRangeDic[$"RL_{chName}"].LowerLimit = range.LowerLimitF;
            this.UpdateLimitsBySDP(ch, sdp);
            mTemporaryRangeDic[$"AVE_TAP_{chName}"].UpperLimit = Const.AVE_TAP_UPPER_LIMIT;
            mTemporaryRangeDic[$"AVE_TAP_{chName}"].LowerLimit = Const.AVE_TAP_LOWER_LIMIT;
        }

        /// <summary>
        /// After an input type or unit change, sets the SDP selector and writes the new range's
        /// bounds into the range and scale boxes. Each bound is formatted with the range's own
        /// PointPosition, so the scale values start equal to the range.
        /// </summary>
        private void UpdateValueByInTypeChange(int ch)
        {
            string chName = $"CH{ch}";

            var range = GetRange(ch);
            if (range == null)
                return;

            InputFieldItem item = null;
            item = this.InputFields?.Find((n) => n.ItemID == $"SDP_{chName}");
            if (item != null)
            {
                ((ComboBox)item.EditModeControl).SelectedIndex = range.PointPosition;
            }

            SetFloatFieldValue($"RH_{chName}", range.PointPosition, range.UpperLimitF);
            SetFloatFieldValue($"RL_{chName}", range.PointPosition, range.LowerLimitF);
            SetFloatFieldValue($"SH_{chName}", range.PointPosition, range.UpperLimitF);
            SetFloatFieldValue($"SL_{chName}", range.PointPosition, range.LowerLimitF);
        }

        /// <summary>
        /// Rescales the scale and bias values when the decimal point position changes; levelGap is
        /// oldSdp − newSdp, as computed in UpdateSDPHappen, and the text is reformatted with the
        /// channel's SDP as read here.
        /// </summary>
        private void UpdateValueStringBySDP(int ch, int levelGap)
        {
            string chName = $"CH{ch}";
            var sdp = GetSdp(ch);

            MultiplyAndSetFloatFieldValue($"SH_{chName}", sdp, levelGap);
            MultiplyAndSetFloatFieldValue($"SL_{chName}", sdp, levelGap);
            MultiplyAndSetFloatFieldValue($"BIAS_{chName}", sdp, levelGap);
        }

        /// <summary>
        /// Used before validation in ApplyButton_Click so the SH, SL and BIAS limits match the SDP
        /// currently selected.
        /// </summary>
        private void UpdateLimitsByCurrentSDP(int ch)
        {
            var sdp = GetSdp(ch);
            UpdateLimitsBySDP(ch, sdp);
        }

        /// <summary>
        /// Reads the SDP selection as the ComboBox index; a missing field gives 0, and a ComboBox
        /// with nothing selected reports -1.
        /// </summary>
        private int GetSdp(int ch)
        {
            // SDP取得
            var sdp = 0;
            var item = this.InputFields?.Find((n) => n.ItemID == $"SDP_CH{ch}");
            if (item != null)
            {
                sdp = ((ComboBox)item.EditModeControl).SelectedIndex;
            }

            return sdp;
        }

        private void UpdateLimitsBySDP(int ch, int sdp)
        {
            string chName = $"CH{ch}";
            // A channel with no input type has no entries from UpdateNumLimit; the stored limits
            // apply to it.
            if (!mTemporaryRangeDic.ContainsKey($"SH_{chName}"))
                return;

            // Each bound is the ±99999 constant times Util.GetMagnification(-sdp); for sdp 2 the
            // upper limit is 99999 × GetMagnification(-2).
            mTemporaryRangeDic[$"SH_{chName}"].UpperLimit = AffectLevelGap(Const.SCALE_UPPER_LIMIT, -sdp);
            mTemporaryRangeDic[$"SH_{chName}"].LowerLimit = AffectLevelGap(Const.SCALE_LOWER_LIMIT, -sdp);
            mTemporaryRangeDic[$"SL_{chName}"].UpperLimit = AffectLevelGap(Const.SCALE_UPPER_LIMIT, -sdp);
            mTemporaryRangeDic[$"SL_{chName}"].LowerLimit = AffectLevelGap(Const.SCALE_LOWER_LIMIT, -sdp);
            mTemporaryRangeDic[$"BIAS_{chName}"].UpperLimit = AffectLevelGap(Const.SCALE_UPPER_LIMIT, -sdp);
            mTemporaryRangeDic[$"BIAS_{chName}"].LowerLimit = AffectLevelGap(Const.SCALE_LOWER_LIMIT, -sdp);
        }

        /// <summary>
        /// Multiplies a value by the magnification for a decimal shift of gap.
        /// </summary>
        private decimal AffectLevelGap(decimal org, int gap)
        {
            return org * Util.GetMagnification(gap);
        }

        /// <summary>
        /// 制限参照用の値を取得
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private string FindFieldValueForLimit(string id)
        {
            // Returns the first value extracted from the field with this ID, or an empty string
            // when extraction yields no values; callers treat empty as "not selected".
            string extractError;
            var valueList = this.InputFields?.Find((n) => n.ItemID == id).ExtractValueList(out extractError);
            if (valueList?.Count == 0)
                return string.Empty;

            return valueList[0].Value;
        }

        /// <summary>
        /// True for resistor, voltage and universal signal types; every other type returns false.
        /// </summary>
        private bool IsVoltageOhmInput(InputSignalType typeInfo)
        {
            // 電圧入力・抵抗入力・ユニバーサル入力ON
            if (typeInfo.SType == InputSignalType.SignalType.Resistor
                || typeInfo.SType == InputSignalType.SignalType.Voltage
                || typeInfo.SType == InputSignalType.SignalType.UniSignal)
            {
                return true;
            }

            // 上記以外
            return false;
        }

        /// <summary>
        /// Unknown IDs are ignored, so rules for fields that are not in InputFields do nothing.
        /// </summary>
        private void SetFieldEnable(string id, bool isEnable)
        {
            var target = this.InputFields?.Find((n) => n.ItemID == id);

            if (target != null)
            {
                target.IsEnable = isEnable;
            }
        }

        private InputFieldItem GetFieldItem(string id)
        {
            return this.InputFields?.Find((n) => n.ItemID == id);
        }

        /// <summary>
        /// Returns 0 when the field is missing or its entered value does not parse as a float.
        /// </summary>
        private float GetFloatFieldValue(string id)
        {
            var target = this.InputFields?.Find((n) => n.ItemID == id);

            float result = 0;
            if (target != null)
            {
                float.TryParse(target.InputedValue, out result);
            }
            return result;
        }

        /// <summary>
        /// Reloads one field from DataSource, discarding whatever the user typed there.
        /// </summary>
        private void RestoreDeviceSettings(string id)
        {
            var target = this.InputFields?.Find((n) => n.ItemID == id);
            if (target != null)
            {
                target.RefreshValue(this.DataSource);
            }
        }

        /// <summary>
        /// With no value given, the box's current text is parsed and rewritten in the format for
        /// sdp; text that does not parse is left as it is.
        /// </summary>
        private void SetFloatFieldValue(string id, int sdp, decimal? value = null)
        {
            var item = this.InputFields?.Find((n) => n.ItemID == id);
            if (value == null)
            {
                if (decimal.TryParse(((TextBox)item.EditModeControl).Text, out var t))
                {
                    value = t;
                }
                else
                {
                    return;
                }
            }
            ((TextBox)item.EditModeControl).Text = Util.ConvertToFloatString(sdp, value.Value);
        }

        /// <summary>
        /// Multiplies the parsed text by the magnification for levelGap and reformats it for sdp;
        /// text that does not parse is left unchanged.
        /// </summary>
        private void MultiplyAndSetFloatFieldValue(string id, int sdp, int levelGap)
        {
            var item = this.InputFields?.Find((n) => n.ItemID == id);
            if (!decimal.TryParse(((TextBox)item.EditModeControl).Text, out var value))
            {
                return;
            }

            var newValue = value * Util.GetMagnification(levelGap);
            ((TextBox)item.EditModeControl).Text = Util.ConvertToFloatString(sdp, newValue);
        }

        /// <summary>
        /// Returns the signal range for a channel's selected input type, or null when none is
        /// selected. Temperature inputs hold two ranges: Range1 when the unit field equals UNIT_C,
        /// otherwise Range2; all other inputs use Range1.
        /// </summary>
        private SignalRange GetRange(int ch)
        {
            string chName = $"CH{ch}";
            var rangeStr = FindFieldValueForLimit($"IN_{chName}");
            if (rangeStr == string.Empty)
                return null;

            InputSignalType typeInfo = Commons.Const.SIGNAL_RANGE_DIC[int.Parse(rangeStr)];
            if (InputSignalType.IsTemperatureInput(typeInfo))
            {
                if (FindFieldValueForLimit($"UNIT_{chName}") == Commons.Const.UNIT_C.ToString())
                {
                    return typeInfo.Range1;
                }
                else
                {
                    return typeInfo.Range2;
                }
            }
            else
            {
                return typeInfo.Range1;
            }
        }

        /// <summary>
        /// Checks every ASCII-mode field (user ID and password) and stops at the first failure,
        /// naming that field's label in the error.
        /// </summary>
        private bool ValidateIDPass(out string error)
        {
            error = string.Empty;

            var targets = InputFields.FindAll((n) => n.Mode == InputFieldItem.ValidMode.ASCII);
            foreach (var target in targets)
            {
                if (!target.SelfAsciiValidation())
                {
                    error = string.Format(Framework.GetString("SettingsScreen.Error.AsciiError"), ((Label)target.LabelControl).Content);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validates every NUMBER field in list order and stops at the first failure. A field with
        /// a temporary range entry is checked against that range; otherwise the field validates
        /// itself against its settings limits. The error is prefixed with "(CHn)" for channel
        /// fields and shows both bounds formatted with the field's SDP.
        /// </summary>
        private bool ValidateAllNum(out string error)
        {
            error = string.Empty;

            // 入力フィールド
            foreach (var field in InputFields)
            {
                if (field.Mode == InputFieldItem.ValidMode.NUMBER)
                {
                    var chStr = "";
                    if (field.Ch != 0)
                    {
                        chStr = $"(CH{field.Ch})";
                    }
                    var sdp = GetFieldSdp(field);
                    // For example, once a channel has entries, AVE_TAP_CH1 = "1" fails against
                    // 2..100 and the message reports 100 and 2 with SDP 0.
                    if (mTemporaryRangeDic.ContainsKey(field.ItemID))
                    {
                        // 一時的な制限
                        var target = mTemporaryRangeDic[field.ItemID];
                        if (!ValidateNum(field, target.UpperLimit, target.LowerLimit))
                        {
                            error = chStr + string.Format(Framework.GetString("SettingsScreen.Error.RangeError"),
                                ((Label)field.LabelControl).Content,
                                Util.ConvertToFloatString(sdp, target.UpperLimit),
                                Util.ConvertToFloatString(sdp, target.LowerLimit));
                            return false;
                        }
                    }
                    else
                    {
                        // 設定値制限
                        if (!field.SelfNumValidation(sdp))
                        {
                            error = chStr + string.Format(Framework.GetString("SettingsScreen.Error.RangeError"),
                                ((Label)field.LabelControl).Content,
                                Util.ConvertToFloatString(sdp, field.Settings?.UpperLimit),
                                Util.ConvertToFloatString(sdp, field.Settings?.LowerLimit));
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Inclusive bounds check on the entered value; text that does not parse as a decimal also
        /// fails.
        /// </summary>
        private bool ValidateNum(InputFieldItem item, decimal max, decimal min)
        {
            var numValue = 0m;
            if (decimal.TryParse(item.InputedValue, out numValue))
            {

                if (numValue <= max && numValue >= min)
                {
                    // OK
                }
                else
                {
                    // NG
                    return false;
                }
            }
            else
            {
                // パース失敗 NG
                return false;
            }

            return true;
        }

        private bool ValidateNum(InputFieldItem item, int sdp, decimal max, decimal min)
        {
            var numValue = 0m;
            if (decimal.TryParse(item.InputedValue, out numValue))
            {

                if (numValue <= max && numValue >= min)
                {
                    // OK
                }
                else
                {
                    // NG
                    return false;
                }
            }
            else
            {
                // パース失敗 NG
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes one configuration log entry with the field label, prefixed with the channel for
        /// channel fields, the value before the update and the value shown from the device.
        /// </summary>
        private void Log(InputFieldItem item, string originalValue, bool result, string error = "")
        {
            const string cHideChars = "****";

            string name = (string)(item.LabelControl as Label)?.Content;
            string deviceValue = (string)(item.RefModeControl as Label)?.Content;
            if (item.Ch != 0)
            {
                name = $"(CH{item.Ch}){name}";
            }
            // User ID and password values, both before and from the device, are replaced with
            // "****" so the log never holds them.
            if (item.Settings.ID == "USER_ID" || item.Settings.ID == "PASSWORD")
            {
                originalValue = cHideChars;
                deviceValue = cHideChars;
            }

            Framework.Instance.LogManager.ConfigLog(result, name, originalValue, deviceValue, error);
        }

        /// <summary>
        /// Decides whether applying the settings needs the connection to be re-established. Over
        /// Ethernet it is always true; otherwise it is true only when one of the listed
        /// communication or connection-type IDs differs between the two dictionaries.
        /// </summary>
        private bool IsNeedReconnecting(Dictionary<string, string> oldValueDic, Dictionary<string, string> newValueDic)
        {
            if (Framework.Instance.SettingsManager.ConnectionMethod == Commons.Const.ConnectionMethodEther)
            {
                return true;
            }


            List<string> checkTargetList = new List<string>
            {
                "USER_ID", "PASSWORD", "IP_ADDR1_P1", "SUBNET1", "DEF_GATEWAY1",
                "PMTIP_MODE", "PMTIP1_IP1", "PMTIP2_IP1", "PMTIP1_MAC1", "PMTIP2_MAC1",
                "DHCP", "SET_PORT", "CNNT_TYPE"
            };

            var changedIds = new List<string>();

            // 変更項目を取得
            foreach (var field in InputFields)
            {
                // Both dictionaries are indexed by every field ID, so each must contain all of
                // them or the indexer throws.
                var newValue = newValueDic[field.ItemID];
                var oldValue = oldValueDic[field.ItemID];
                if (newValue != oldValue)
                {
                    changedIds.Add(field.ItemID);
                }
            }

            // チェック対象が変更されているかどうか
            foreach (var id in changedIds)
            {
                if (-1 != checkTargetList.FindIndex((string n) => n == id))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reloads every field from DataSource; this is how edits are discarded on Cancel and how
        /// fresh device values are shown after Apply.
        /// </summary>
        private void RefreshAllValue()
        {
            // 全フィールドのバインディングを更新
            foreach (var field in this.InputFields)
            {
                field.RefreshValue(this.DataSource);
            }
        }

        /// <summary>
        /// Exposes the current field values as an ID-to-value dictionary built by SettingsUpdater;
        /// ApplyButton_Click uses the same builder for its snapshots.
        /// </summary>
        public Dictionary<string, string> GetFieldValueDic()
        {
            return Managers.TaskManager.SettingsUpdater.GetFieldValueDic(this.InputFields);
        }


        public void Show()
        {
            // mIsLoading suppresses UpdateSDPHappen and UpdateRJCHappen while the fields refresh,
            // so loading values does not rescale numbers or toggle ERJC.
            mIsLoading = true;

            // 最終通信日時を更新
            var dt = Util.ConvertFromUnixTimeValue(Framework.Instance.SettingsManager.DeviceSettings.LastConnectedTime);
            // Last connection time is stored as a Unix time value and shown in the general ("G")
            // date/time pattern of the current culture.
            uiDate.Text = dt.ToString("G");

            mInputAnalogView.UpdateChTab();

            // Limits are rebuilt only when data has been loaded; UpdateLimit runs before
            // UpdateNumLimit so the ranges are taken from the input types just loaded.
            if (this.DataSource != null)
            {
                // 各項目の更新
                RefreshAllValue();
                // 入力に応じて (制限)項目の変更
                this.UpdateLimit();
                for (int i = 1; i <= Commons.Const.ChannelMax; i++)
                {
                    this.UpdateNumLimit(i);
                }
            }

            // 比較
            var updater = Framework.Instance.TaskManager.SettingsUpdater;
            // When an update was prepared earlier, its before/after snapshot is compared and
            // logged here, then cleared so the next Show does not repeat it.
            if (updater.IsCompareReady())
            {
                this.CompareSettings(updater.OriginalValueDic, updater.UpdatingValueDic);
                updater.ClearCompareValueDic();
            }

            // IsRefMode is entered before mIsLoading is cleared, and the children are told the
            // edit state explicitly because the setter does not notify them.
            IsRefMode = true;
            EditModeNotifyEvent?.Invoke(IsEditMode);
            mIsLoading = false;

        }

        public void Hide()
        {

        }

        public void ChangeLanguage(CultureInfo culture)
        {
            this.InitializeComponent();

        }

        private void Common_PreviewTextInput(object sender, RoutedEventArgs e)
        {

        }


        //###################################
        //## Event
        //###################################
        bool mIsLoading;

        /// <summary>
        /// Entering edit mode outside a dialog disables the left menu so the user cannot navigate
        /// away mid-edit; IsRefMode re-enables it.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            IsEditMode = true;
            if (this.mOwnerDialog == null)
            {
                Framework.Instance.ScreenManager.ChangeLeftMenuEnable(false);
            }
            // 編集モードに変更通知
            EditModeNotifyEvent?.Invoke(IsEditMode);
        }

        /// <summary>
        /// Handles Apply: refreshes SDP limits, validates, snapshots the values, runs the device
        /// update on a worker thread and then shows the outcome. IsEnabled is false for the whole
        /// run, and the finally block re-enables the screen on every return path, including
        /// validation errors.
        /// </summary>
        private async void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            var updater = Framework.Instance.TaskManager.SettingsUpdater;

            // 適用ボタン
            this.IsEnabled = false;
            try
            {
                string error;

                // SH, SL and BIAS limits are refreshed from the current SDP selection so
                // validation does not use limits from an earlier SDP.
                for (int ch = 1; ch <= Commons.Const.ChannelMax; ch++)
                {
                    // Only channels for which UpdateNumLimit created the SH, SL and BIAS entries
                    // (an input type is selected) are updated.
                    UpdateLimitsByCurrentSDP(ch);
                }

                // 入力制限確認
                if (!ValidateIDPass(out error))
                {
                    Util.ShowError(error);
                    return;
                }

                if (!ValidateAllNum(out error))
                {
                    Util.ShowError(error);
                    return;
                }

                // OriginalValueDic is the snapshot of the values before the update;
                // CompareSettings later uses it as the "before" value for logging.
                updater.OriginalValueDic = Managers.TaskManager.SettingsUpdater.GetFieldValueDic(this.InputFields);
                //ダイアログ用実装
                if (this.mOwnerDialog != null)
                {
                    // In a dialog, the device values come from the main settings screen's fields;
                    // on the normal screen the snapshot just taken stands in for them.
                    // IsNeedReconnecting compares against these values.
                    updater.DeviceValueDic = Framework.Instance.ScreenManager.GetSettingsScreenFieldValueDic();
                }
                else
                {
                    updater.DeviceValueDic = updater.OriginalValueDic;
                }

                updater.UpdatingValueDic = new Dictionary<string, string>();
                foreach (var field in InputFields)
                {
                    // The duplicate check is needed because RE_SAMP appears once per channel; only
                    // the first channel's value is kept.
                    if (!updater.UpdatingValueDic.ContainsKey(field.ItemID))
                        updater.UpdatingValueDic.Add(field.ItemID, field.InputedValue);
                }

                // Ether再接続が必要かどうか
                var isNeedEtherSW = IsNeedReconnecting(updater.DeviceValueDic, updater.UpdatingValueDic);

                // The device update runs on a worker thread so the UI stays responsive; error is
                // filled by UpdateDeviceSettings through the captured variable and read after the
                // await.
                var result = await Task.Run(() =>
                    Framework.Instance.TaskManager.SettingsUpdater.UpdateDeviceSettings(this.InputFields, isNeedEtherSW, out error));

                if (!result)

                {
                    Util.ShowError(error);
                    return;
                }

                // When a reconnect is needed the user is told, the screen returns to view mode,
                // the connection is dropped, any dialog is closed and the home screen is shown;
                // the compare step is left to Show.
                if (isNeedEtherSW)
                {
                    // 通知
                    Managers.ScreenManager.ScreenManager.ShowMessageDialog(
                        MessageBoxButton.OK, Framework.GetString("SettingsScreen.EtherUpdateMessage"), MessageBoxImage.Asterisk);

                    // 表示モードに変更
                    IsRefMode = true;
                    this.EditModeNotifyEvent?.Invoke(IsEditMode);

                    // 切断
                    Framework.Instance.CommunicationManager.Disconnect(false);

                    //ダイアログ用変更
                    if (this.mOwnerDialog != null)
                    {
                        this.mOwnerDialog.Close();
                    }

                    // ホームに
                    Framework.Instance.ScreenManager.ShowHomeScreen();
                }
                else
                {

                    // 表示を書き換える
                    this.DataSource = null;
                    // The screen is rebound to the device settings just written so RefreshAllValue
                    // shows what the device now holds.
                    this.DataSource = Framework.Instance.SettingsManager.DeviceSettings.Settings;

                    //更新したものを反映
                    this.RefreshAllValue();

                    // 元の値と更新後の値を比較
                    this.CompareSettings(updater.OriginalValueDic, updater.UpdatingValueDic);
                    updater.ClearCompareValueDic();

                    // 表示モードに変更
                    IsRefMode = true;
                    this.EditModeNotifyEvent?.Invoke(IsEditMode);

                    //ダイアログ用条件分岐
                    if (this.mOwnerDialog != null)
                    {
                        // In a dialog, the header switches to the result text, the dialog shows
                        // the serial number and the VZ_TAG value from local settings, and confirm
                        // mode replaces the view mode set just above.
                        this.uiModeTitle.Text = Framework.GetString("SettingsScreen.ResultTitle");
                        this.uiModeGuidance.Text = Framework.GetString("SettingsScreen.ResultGuide");
                        this.mOwnerDialog.uiSerialNoValue.Text = Framework.Instance.SettingsManager.DeviceSettings.SerialNumber;
                        this.mOwnerDialog.uiTagValue.Text = Framework.Instance.SettingsManager.FindSettingByIDLocal("VZ_TAG")?.Value;
                        IsConfirmMode = true;
                    }

                    // Tells the screen manager to update its sources, passing whether the update
                    // came from the dialog.
                    Framework.Instance.ScreenManager.UpdateSource(this.mOwnerDialog != null);
                }
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// Marks each field whose displayed value differs from the value sent, and logs every field
        /// with its before value and the result.
        /// </summary>
        private void CompareSettings(Dictionary<string, string> originalValueDic, Dictionary<string, string> updatingValueDic)
        {
            // RE_SAMP is shared by all channels, so only its first occurrence is logged.
            bool isReSampLogged = false;
            // 比較結果をビューに反映
            foreach (var field in InputFields)
            {
                var before = originalValueDic[field.ItemID];
                var after = updatingValueDic[field.ItemID];
                string error = null;
                var result = true;

                if (!field.CompareShowingValue(after))
                {
                    error = Framework.GetString("SettingsScreen.CompareErrorMessage");
                    result = false;
                    field.ShowError(true, error);
                }
                else
                {
                    field.ShowError(false, error);
                }

                if (field.Settings.ID == "RE_SAMP")
                {
                    if (isReSampLogged)
                        continue;
                    isReSampLogged = true;
                }
                // 原因調査用ログに記録
                Log(field, before, result, error);
            }
        }

        /// <summary>
        /// Discards edits: channel event handling is switched off while the fields reload and
        /// limits are recomputed, so the controls do not react to their own value changes, then
        /// switched back on before returning to view mode.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // 再描画を止める
            foreach (var item in InputAnalogView.ChannelControlList)
            {
                item.SetEventEnable(false);
            }

            // 編集結果破棄のため、元に戻す
            this.RefreshAllValue();

            // 所定の更新
            // 入力制約を更新
            this.UpdateLimit();
            for (int i = 1; i <= Commons.Const.ChannelMax; i++)
            {
                this.UpdateNumLimit(i);
            }

            // 再描画を再開する
            foreach (var item in InputAnalogView.ChannelControlList)
            {
                item.SetEventEnable(true);
            }

            IsRefMode = true;
            EditModeNotifyEvent?.Invoke(IsEditMode);
        }

        /// <summary>
        /// Closes the owning dialog; on the normal screen there is no owner and nothing happens.
        /// </summary>
        private void uiConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            this.mOwnerDialog?.Close();
        }

        /// <summary>
        /// Handles a change of the decimal point selector for one channel.
        /// </summary>
        private void UpdateSDPHappen(object sender, EventArgs e)
        {
            // Show sets mIsLoading while it refreshes the fields, so the changes made during
            // loading do not rescale values or toggle fields.
            if (mIsLoading)
                return;

            var ev = e as UpdateLimitEventArgs;
            int? ch = ev?.Channel;

            // new, old値を求める
            var selevt = ev.OriginalEvent as SelectionChangedEventArgs;

            // Only selection changes with both a removed and an added item are handled; the items
            // are KeyValuePair<int, string> entries whose Value text is the SDP.
            if (selevt == null)
                return;

            if (selevt.RemovedItems.Count == 0 || selevt.AddedItems.Count == 0)
                return;

            var before = (KeyValuePair<int, string>)selevt.RemovedItems[0];
            var after = (KeyValuePair<int, string>)selevt.AddedItems[0];

            var oldSdp = int.Parse(before.Value);
            var newSdp = int.Parse(after.Value);

            // 同じなら更新しない
            if (oldSdp == newSdp)
                return;

            // 入れ替え
            if (ch.HasValue)
            {
                // For example, changing from 1 to 3 gives levelGap -2: the limits are rebuilt for
                // SDP 3 and the SH, SL and BIAS values are multiplied by Util.GetMagnification(-2)
                // and reformatted for SDP 3.
                var levelGap = oldSdp - newSdp;

                this.UpdateLimitsBySDP(ch.Value, newSdp);
                this.UpdateValueStringBySDP(ch.Value, levelGap);
            }
        }

        /// <summary>
        /// Re-evaluates ERJC enablement when the RJC switch changes: editable only for thermocouple
        /// input with RJC off, otherwise disabled.
        /// </summary>
        private void UpdateRJCHappen(object sender, EventArgs e)
        {
            if (mIsLoading)
                return;

            var eventArgs = e as UpdateLimitEventArgs;
            if (eventArgs == null)
                return;

            var ch = eventArgs.Channel;
            string chName = $"CH{ch}";

            // 参照対象を取得
            // 有る場合は取得
            var typeStr = FindFieldValueForLimit($"IN_{chName}");
            if (typeStr == string.Empty)
                return;


            InputSignalType typeInfo = Commons.Const.SIGNAL_RANGE_DIC[int.Parse(typeStr)];
            Resources.Controls.ToggleSwitch rjcSwitch = eventArgs.OriginalSender as Resources.Controls.ToggleSwitch;
            if (typeInfo.SType == InputSignalType.SignalType.TC)
            {
                // 参照対象のフィールドの切り替え
                SetFieldEnable($"ERJC_{chName}", rjcSwitch.IsOn.Equals(false));
            }
            else
            {
                // 上記以外 操作不可
                SetFieldEnable($"ERJC_{chName}", false);
            }
        }

        /// <summary>
        /// Handles a change that affects limits. Enablement is recomputed for the whole screen
        /// first; for a channel, a change from the type selector or a unit control then rewrites
        /// the range and scale values, and the channel's numeric limits are rebuilt last so they
        /// match the new range.
        /// </summary>
        private void UpdateLimitInputHappen(object sender, EventArgs e)
        {
            UpdateLimit();

            var ev = e as UpdateLimitEventArgs;
            int? ch = ev?.Channel;

            if (ch.HasValue)
            {
                var senderName = ev?.OriginalSender?.Name;
                // The sender is identified by its control name; uiTypeForm is the input type
                // selector and names starting with uiUnit are the unit controls.
                if (senderName == "uiTypeForm")
                {
                    UpdateValueByInTypeChange(ch.Value);
                }
                // 入力信号 単位
                if (senderName.StartsWith("uiUnit"))
                {
                    UpdateValueByInTypeChange(ch.Value);
                }

                // Runs for every channel event, not only type or unit changes, so the limits
                // always follow the selected range and SDP.
                UpdateNumLimit(ch.Value);
            }
        }
    }
}
