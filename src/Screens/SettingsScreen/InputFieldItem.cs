/*
 * Binds one setting row of the settings screen to a setting ID and a ValidMode. The row has a
 * reference label, an edit control, a caption, a delimiter and an error label. The constructor
 * attaches the keyboard, paste and input-method filtering for the chosen mode to the edit control.
 * RefreshValue then finds the matching Settings entry in a list and fills both controls: IP and
 * MAC rows are built from four or six separate segment settings, and some number rows are shown as
 * scaled decimals. Going the other way, ExtractValueList turns the edit control's content back
 * into (setting ID, value) pairs, splitting addresses into segments, while the validation,
 * AdjustText and CompareShowingValue methods check or clamp the typed text against the entry's
 * limits. RefreshValue must run before these paths and before the ASCII and Unicode input checks,
 * because it sets the Settings and DataSource they read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.SettingsManager;
using Welbetor.VZeroSettings.Resources.Controls;
using Welbetor.VZeroSettings.Resources.Styles;

namespace Welbetor.VZeroSettings.Screens.SettingsScreen
{
    /// <summary>
    /// FindByInput matches rows by edit-control reference and returns the first hit, so each edit
    /// control is expected to belong to a single row.
    /// </summary>
    public class InputFieldItem
    {
        /// <summary>
        /// Maps a setting ID to its choice list, from device value to resource key.
        /// InitializeComboBox indexes it directly, so a DROPDOWN item whose ID has no entry throws
        /// KeyNotFoundException in the constructor. The eight channels of each kind share one
        /// static dictionary instance.
        /// </summary>
        private Dictionary<string, Dictionary<int, string>> CHOICES_DIC = new Dictionary<string, Dictionary<int, string>>()
        {
            {"PMTIP_MODE", new Dictionary<int, string>
                {
                    {0, "SettingsScreen.Choices.PRMITIP_MODE_0"},
                    {1, "SettingsScreen.Choices.PRMITIP_MODE_1"},
                    {2, "SettingsScreen.Choices.PRMITIP_MODE_2"}
                }
            },
            {"CNNT_TYPE", new Dictionary<int, string>
                {
                    {0, "SettingsScreen.Choices.CNN_TYPE_0"},
                    {1, "SettingsScreen.Choices.CNN_TYPE_1"},
                    {2, "SettingsScreen.Choices.CNN_TYPE_2"},
                    {3, "SettingsScreen.Choices.CNN_TYPE_3"}
                }
            },
            {"IN_CH1", CHOICES_INPUTTYPE_DIC},
            {"IN_CH2", CHOICES_INPUTTYPE_DIC},
            {"IN_CH3", CHOICES_INPUTTYPE_DIC},
            {"IN_CH4", CHOICES_INPUTTYPE_DIC},
            {"IN_CH5", CHOICES_INPUTTYPE_DIC},
            {"IN_CH6", CHOICES_INPUTTYPE_DIC},
            {"IN_CH7", CHOICES_INPUTTYPE_DIC},
            {"IN_CH8", CHOICES_INPUTTYPE_DIC},
            { "RE_SAMP", new Dictionary<int, string>
                {
                    {0, "SettingsScreen.Choices.RE_SAMP_0"},
                    {1, "SettingsScreen.Choices.RE_SAMP_1"},
                    {2, "SettingsScreen.Choices.RE_SAMP_2"},
                    {3, "SettingsScreen.Choices.RE_SAMP_3"}
                }
            },
            {"SDP_CH1", CHOICES_SDP_DIC},
            {"SDP_CH2", CHOICES_SDP_DIC},
            {"SDP_CH3", CHOICES_SDP_DIC},
            {"SDP_CH4", CHOICES_SDP_DIC},
            {"SDP_CH5", CHOICES_SDP_DIC},
            {"SDP_CH6", CHOICES_SDP_DIC},
            {"SDP_CH7", CHOICES_SDP_DIC},
            {"SDP_CH8", CHOICES_SDP_DIC},
            {"BSL_CH1", CHOICES_BURNOUT_DIC},
            {"BSL_CH2", CHOICES_BURNOUT_DIC},
            {"BSL_CH3", CHOICES_BURNOUT_DIC},
            {"BSL_CH4", CHOICES_BURNOUT_DIC},
            {"BSL_CH5", CHOICES_BURNOUT_DIC},
            {"BSL_CH6", CHOICES_BURNOUT_DIC},
            {"BSL_CH7", CHOICES_BURNOUT_DIC},
            {"BSL_CH8", CHOICES_BURNOUT_DIC},
            {"FREQ_CH1", CHOICES_FREQ_DIC},
            {"FREQ_CH2", CHOICES_FREQ_DIC},
            {"FREQ_CH3", CHOICES_FREQ_DIC},
            {"FREQ_CH4", CHOICES_FREQ_DIC},
            {"FREQ_CH5", CHOICES_FREQ_DIC},
            {"FREQ_CH6", CHOICES_FREQ_DIC},
            {"FREQ_CH7", CHOICES_FREQ_DIC},
            {"FREQ_CH8", CHOICES_FREQ_DIC}
        };

        /// <summary>
        /// Maps the ID of an address's first segment setting to the IDs of all its segments in
        /// order: four for IP, six for MAC. GetIpSettings, GetMacSettings, DecompIP and DecompMAC
        /// index it with the row's own ID, so IP and MAC rows must be created with a first-segment
        /// ID, or the indexer throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string[]> SEG_DIC = new Dictionary<string, string[]>()
        {
            {"IP_ADDR1_P1", new string[]{ "IP_ADDR1_P1", "IP_ADDR2_P1", "IP_ADDR3_P1", "IP_ADDR4_P1" }},
            {"IP_ADDR1_P2", new string[]{ "IP_ADDR1_P2", "IP_ADDR2_P2", "IP_ADDR3_P2", "IP_ADDR4_P2" }},
            {"SUBNET1", new string[]{ "SUBNET1", "SUBNET2", "SUBNET3", "SUBNET4" }},
            {"DEF_GATEWAY1", new string[]{ "DEF_GATEWAY1", "DEF_GATEWAY2", "DEF_GATEWAY3", "DEF_GATEWAY4" }},
            {"PMTIP1_IP1", new string[]{ "PMTIP1_IP1", "PMTIP1_IP2", "PMTIP1_IP3", "PMTIP1_IP4" }},
            {"PMTIP2_IP1", new string[]{ "PMTIP2_IP1", "PMTIP2_IP2", "PMTIP2_IP3", "PMTIP2_IP4" }},
            {"PMTIP1_MAC1", new string[]{ "PMTIP1_MAC1", "PMTIP1_MAC2", "PMTIP1_MAC3", "PMTIP1_MAC4", "PMTIP1_MAC5", "PMTIP1_MAC6" }},
            {"PMTIP2_MAC1", new string[]{ "PMTIP2_MAC1", "PMTIP2_MAC2", "PMTIP2_MAC3", "PMTIP2_MAC4", "PMTIP2_MAC5", "PMTIP2_MAC6" }}
        };

        /// <summary>
        /// Holds the two setting IDs that GetShowingString treats specially and the character cap
        /// for NUMBER fields.
        /// </summary>
        private static class Const
        {
            public const string PASSWORD_RID = "PASSWORD";
            public const string USERID_RID = "USER_ID";
            /// <summary>
            /// Typing is refused once the text minus the selection already has 20 characters, and a
            /// paste is allowed when the result has at most 20, so both paths cap NUMBER text at 20
            /// characters.
            /// </summary>
            public const int NUM_FIELD_MAX_LENGTH = 20;
        }

        /// <summary>
        /// Decides the type EditModeControl is cast to: TextBox for ASCII, UNICODE, IP, MAC and
        /// NUMBER, ToggleSwitch for ONOFF, ToggleButton for TOGGLEBUTTON and ComboBox for DROPDOWN.
        /// A control of another type makes those casts throw InvalidCastException.
        /// </summary>
        public enum ValidMode
        {
            ASCII,
            UNICODE,
            IP,
            MAC,
            NUMBER,
            ONOFF,
            DROPDOWN,
            TOGGLEBUTTON,
        }

        /// <summary>
        /// Cast to Label wherever it is written, so it must be a Label.
        /// </summary>
        public FrameworkElement RefModeControl { get; set; }
        public FrameworkElement EditModeControl { get; set; }
        public FrameworkElement LabelControl { get; set; }
        public FrameworkElement DeliControl { get; set; }
        /// <summary>
        /// Cast to Label in ShowError.
        /// </summary>
        public FrameworkElement ErrorControl { get; set; }
        public string ItemID { get; set; }
        /// <summary>
        /// The entry whose ID equals ItemID, as found by the latest RefreshValue; it is null before
        /// that and after a failed lookup. ExtractValueList then returns an empty list.
        /// </summary>
        public Settings Settings { get; set; }
        public ValidMode Mode { get; set; }
        /// <summary>
        /// The whole list passed to the latest RefreshValue, used to find sibling settings such as
        /// address segments and the SDP, input-type and unit entries of channel Ch.
        /// </summary>
        private List<Settings> DataSource;
        /// <summary>
        /// Returns the value in its displayed form: a DROPDOWN gives its localized label rather
        /// than its key, and ONOFF gives the same text RefreshValue puts on the label, which lets
        /// CompareShowingValue compare it with the shown string.
        /// </summary>
        public string InputedValue
        {
            get
            {
                switch (Mode)
                {
                    case ValidMode.ASCII:
                    case ValidMode.NUMBER:
                    case ValidMode.UNICODE:
                    case ValidMode.IP:
                    case ValidMode.MAC:
                        return ((TextBox)EditModeControl).Text;
                    case ValidMode.ONOFF:
                        return BoolToOnOffString(ItemID, ((ToggleSwitch)EditModeControl).IsOn);
                    case ValidMode.TOGGLEBUTTON:
                        // IsChecked is a nullable bool, so an indeterminate state falls through to
                        // the Fahrenheit sign.
                        if(((ToggleButton)EditModeControl).IsChecked == true)
                        {
                            return "℃";
                        }
                        else
                        {
                            return "℉";
                        }
                    case ValidMode.DROPDOWN:
                        // SelectedItem is one of the KeyValuePair entries of the dictionary set as
                        // ItemsSource; with no selection the unboxing cast throws.
                        return ((KeyValuePair<int, string>)((ComboBox)EditModeControl).SelectedItem).Value;
                    default:
                        return null;
                }
            }
        }

        private bool isEnable = true;
        /// <summary>
        /// The setter passes the flag to four controls; ErrorControl is left out.
        /// </summary>
        public bool IsEnable
        {
            get { return isEnable; }
            set { isEnable = value;
                RefModeControl.IsEnabled = value;
                EditModeControl.IsEnabled = value;
                LabelControl.IsEnabled = value;
                DeliControl.IsEnabled = value;
            }
        }

        /// <summary>
        /// Channel number used to build sibling IDs, so channel 3 reads SDP_CH3, IN_CH3 and
        /// UNIT_CH3. It must be set before RefreshValue for NUMBER rows that are shown as decimals.
        /// </summary>
        public int Ch { get; set; }

        #region   入力検証
        /// <summary>
        /// Text of the UNICODE box taken when a text composition starts; PreviewUnicodeTextInput
        /// restores it when the result would be too long.
        /// </summary>
        private string mOriginalString = "";
        /// <summary>
        /// Set only for ASCII, MAC and NUMBER. PreviewTextInput accepts everything while it is
        /// null, and IP rows use their own typed-text handler instead.
        /// </summary>
        private Func<object, bool> InputValidationFunc { get; set; }
        public InputFieldItem(FrameworkElement refCon, FrameworkElement editCon,
                                                FrameworkElement label, FrameworkElement deli, FrameworkElement error,
                                                string id, ValidMode mode)
        {
            RefModeControl = refCon;
            EditModeControl = editCon;
            LabelControl = label;
            DeliControl = deli;
            ErrorControl = error;
            ItemID = id;
            Mode = mode;
            switch (mode)
            {
                case ValidMode.ASCII:
                    // The handler is removed before it is added, so the same delegate is never
                    // attached to the control twice.
                    DataObject.RemovePastingHandler(editCon, AsciiBoxPastingEventHandler);
                    DataObject.AddPastingHandler(editCon, AsciiBoxPastingEventHandler);
                    editCon.PreviewTextInput += PreviewTextInput;
                    ((TextBox)editCon).ContextMenu = null;
                    InputValidationFunc = IsAsciiText;
                    // Turning off the input method makes characters arrive one by one as typed
                    // text, so IsAsciiText judges each one.
                    InputMethod.SetIsInputMethodEnabled((TextBox)editCon, false);
                    break;
                case ValidMode.UNICODE:
                    // UNICODE rows keep the input method on and get no InputValidationFunc; length
                    // is checked against the composition-start snapshot instead.
                    TextCompositionManager.AddPreviewTextInputStartHandler((TextBox)editCon, PreviewUnicodeTextInputStart);
                    TextCompositionManager.AddPreviewTextInputHandler((TextBox)editCon, PreviewUnicodeTextInput);
                    DataObject.RemovePastingHandler(editCon, UnicodeTextBoxPastingHandler);
                    DataObject.AddPastingHandler(editCon, UnicodeTextBoxPastingHandler);
                    ((TextBox)editCon).ContextMenu = null;
                    break;
                case ValidMode.IP:
                    // IP, MAC and NUMBER rows intercept paste through the command system, where
                    // ASCII and UNICODE rows use DataObject pasting handlers.
                    CommandManager.RemovePreviewExecutedHandler((TextBox)editCon, Handler.ExecuteIPPaste);
                    CommandManager.AddPreviewExecutedHandler((TextBox)editCon, Handler.ExecuteIPPaste);
                    editCon.PreviewTextInput += Handler.PreviewIPTextInput;
                    ((TextBox)editCon).ContextMenu = null;
                    InputMethod.SetIsInputMethodEnabled((TextBox)editCon, false);
                    break;
                case ValidMode.MAC:
                    CommandManager.RemovePreviewExecutedHandler((TextBox)editCon, Handler.ExecuteMACPaste);
                    CommandManager.AddPreviewExecutedHandler((TextBox)editCon, Handler.ExecuteMACPaste);
                    editCon.PreviewTextInput += PreviewTextInput;
                    ((TextBox)editCon).ContextMenu = null;
                    InputValidationFunc = IsMACInput;
                    InputMethod.SetIsInputMethodEnabled((TextBox)editCon, false);
                    break;
                case ValidMode.NUMBER:
                    CommandManager.RemovePreviewExecutedHandler((TextBox)editCon, NumberBoxPastingEventHandler);
                    CommandManager.AddPreviewExecutedHandler((TextBox)editCon, NumberBoxPastingEventHandler);
                    editCon.PreviewTextInput += PreviewTextInput;
                    ((TextBox)editCon).ContextMenu = null;
                    InputValidationFunc = IsNumberInput;
                    break;
                case ValidMode.DROPDOWN:
                    InitializeComboBox((ComboBox)editCon, id);
                    break;
                // ONOFF and TOGGLEBUTTON rows need no input filtering; their values come from
                // control state.
                case ValidMode.ONOFF:
                    // DO NOTHING
                    break;
                default:
                    // DO NOTHING
                    break;
            }
        }

        /// <summary>
        /// Setting Handled to true drops the typed text before it reaches the box.
        /// </summary>
        public void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isValid = true;
            if (InputValidationFunc != null)
            {
                isValid = InputValidationFunc(e);
            }
            if (!isValid)
            {
                e.Handled = true;
            }
        }

        #region   ASCII
        /// <summary>
        /// Cancels the paste when the sender is not a TextBox or the text is not ASCII-only. It
        /// also cancels when the current length plus the pasted length reaches UpperLimit. The
        /// selection is not subtracted, so with a limit of 16 and 10 characters present, a
        /// 6-character paste is refused and a 5-character one gives 15.
        /// </summary>
        private void AsciiBoxPastingEventHandler(object sender, DataObjectPastingEventArgs e)
        {
            TextBox tb = sender as TextBox;
            string str = e.DataObject.GetData(typeof(string)) as string;
            if (tb == null || !str.IsAsciiOnly())
            {
                e.CancelCommand();
                e.Handled = true;
                return;
            }
            if (tb.Text.Length + str.Length >= int.Parse(Settings.UpperLimit))
            {
                e.CancelCommand();
                e.Handled = true;
                return;
            }
        }
        #endregion ASCII

        #region NUMBER
        /// <summary>
        /// Only Paste is handled here; other commands pass through untouched.
        /// </summary>
        private void NumberBoxPastingEventHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command != ApplicationCommands.Paste)
            {
                return;
            }
            TextBox textBox = sender as TextBox;

            if (textBox == null)
            {
                return;
            }
            // The default paste is always suppressed; the text is inserted only through the
            // explicit Paste call below, when it passes both checks.
            e.Handled = true;

            string text = Clipboard.GetText();
            // The selection is subtracted because it is replaced. For example, with "123", one
            // character selected and "4567" on the clipboard, the result has 4 + 3 - 1 = 6
            // characters.
            int newTextLength = text.Length + textBox.Text.Length - textBox.SelectionLength;

            if (text.IsNumberInput() && newTextLength <= Const.NUM_FIELD_MAX_LENGTH)
            {
                textBox.Paste();
            }
        }
        #endregion NUMBER

        #region UNICODE
        /// <summary>
        /// Runs before the composed text is inserted, so the snapshot is the text as it was before
        /// this composition.
        /// </summary>
        private void PreviewUnicodeTextInputStart(object sender, TextCompositionEventArgs e)
        {
            mOriginalString = ((TextBox)EditModeControl)?.Text;
        }

        /// <summary>
        /// Builds the exact text that would result from replacing the selection with the pasted
        /// text. For example, "abcdef" with 2 characters selected from index 2 and "XYZ" pasted
        /// gives "abXYZef", 7 characters. That length is checked against the character limit Util
        /// derives from the byte limit in UpperLimit.
        /// </summary>
        private void UnicodeTextBoxPastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            string str = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
            // A clipboard without Unicode text cancels the paste.
            if (str == null)
            {
                e.CancelCommand();
                return;
            }
            TextBox tb = (TextBox)EditModeControl;
            var data = tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, str);
            int nextCount = data.Length;
            int maxCount = Util.CalcUTF16CharLimitByBytes(int.Parse(Settings.UpperLimit));
            if (nextCount > maxCount)
            {
                e.CancelCommand();
                return;
            }
        }

        /// <summary>
        /// Checks composed or typed text in UNICODE rows against the same byte-derived character
        /// limit the paste handler uses.
        /// </summary>
        private void PreviewUnicodeTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any text containing CR or LF is dropped, which keeps the field to one line.
            if (e.Text.Contains(System.Environment.NewLine) || e.Text.Contains("\r") || e.Text.Contains("\n"))
            {
                e.Handled = true;
                return;
            }
            TextBox tb = (TextBox)EditModeControl;
            // For ASCII-only input, the new length is predicted from the snapshot plus the input
            // minus the selection. For other input, the box's current length is used as it stands.
            int nextCount = mOriginalString.Length + e.Text.Length - tb.SelectionLength;
            if (!e.Text.IsAsciiOnly())
            {
                nextCount = tb.Text.Length;
            }

            int maxCount = Util.CalcUTF16CharLimitByBytes(int.Parse(Settings.UpperLimit));
            if (nextCount > maxCount)
            {
                // When the limit would be passed, the snapshot is put back into the box with the
                // caret at its previous index, and the input is marked handled.
                int cursorPos = tb.SelectionStart;
                tb.Text = mOriginalString;
                tb.SelectionStart = cursorPos;
                e.Handled = true;
                return;
            }
        }
        #endregion UNICODE
        #endregion 入力検証


        /// <summary>
        /// NUMBER rows only. The text is written back only when FixRangedNumber reports it was
        /// already in range, which turns in-range text such as "050" into "50". Text that needed
        /// clamping is left as typed in the box.
        /// </summary>
        public void AdjustText(int sdp)
        {
            if (Mode != ValidMode.NUMBER)
            {
                return;
            }
            TextBox tb =  (TextBox)EditModeControl;
            if (tb == null)
            {
                return;
            }
            string text = tb.Text;
            bool isAcceptable = FixRangedNumber(sdp, ref text);
            if (isAcceptable)
            {
                tb.Text = text;
            }
        }

        /// <summary>
        /// Returns true when Settings.ID equals a prefix from one of the three SettingsUpdater ID
        /// collections followed by a channel number from 1 to ChannelMax; a prefix P and channel 2
        /// match the ID P2. Settings must be non-null.
        /// </summary>
        public bool IsFloatStringTarget()
        {
            if (Mode != ValidMode.NUMBER)
            {
                return false;
            }
            for (int i = 1; i <= Commons.Const.ChannelMax; i++)
            {
                foreach (string sdpIDStr in Managers.TaskManager.SettingsUpdater.FLOATCONVERT_TARGET_ID_ARRAY_BY_SDP)
                {
                    if (sdpIDStr + i.ToString() == Settings.ID)
                    {
                        return true;
                    }
                }
                foreach (string sdpIDStr in Managers.TaskManager.SettingsUpdater.FLOATCONVERT_TARGET_ID_ARRAY_BY_RANGE)
                {
                    if (sdpIDStr + i.ToString() == Settings.ID)
                    {
                        return true;
                    }
                }
                foreach (string sdpIDStr in Managers.TaskManager.SettingsUpdater.FLOATCONVERT_TARGET_ID_DIC.Keys)
                {
                    if (sdpIDStr + i.ToString() == Settings.ID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// When ItemID is not in the list, the miss is logged and the controls keep their old
        /// content, while Settings becomes null.
        /// </summary>
        public void RefreshValue(List<Settings> source)
        {
            DataSource = null;
            DataSource = source;
            Settings = source.Find(n => n.ID == ItemID);
            if (Settings == null)
            {
                Framework.Instance.LogManager.DebugLog(String.Format("[{0}] is not found", ItemID));
                return;
            }
            switch (Mode)
            {
                case ValidMode.ASCII:
                    string showStr_A = Settings.Value.TrimEnd0();
                    ((Label)RefModeControl).Content = showStr_A;
                    ((TextBox)EditModeControl).Text = showStr_A;

                    // A copy is used so the guide text replaces only the label; the edit box keeps
                    // the stored value.
                    string holdingShowStr_A = showStr_A;
                    // A USER_ID or PASSWORD that still holds the default shows guide text in the
                    // C_25 brush; every other case uses C_01.
                    if (GetShowingString(Settings.ID, ref holdingShowStr_A))
                    {
                        ((Label)RefModeControl).Content = holdingShowStr_A;
                        ((Label)RefModeControl).Foreground = (SolidColorBrush)Framework.GetResource("Colors.C_25");
                    }
                    else
                    {
                        ((Label)RefModeControl).Foreground = (SolidColorBrush)Framework.GetResource("Colors.C_01");
                    }
                    break;
                case ValidMode.UNICODE:
                    string showStr_U = Settings.Value.TrimEnd0();
                    ((Label)RefModeControl).Content = showStr_U;
                    ((TextBox)EditModeControl).Text = showStr_U;
                    break;
                case ValidMode.NUMBER:
                    string showStr_N = Settings.Value;
                    // Rows listed as float targets show the raw integer rescaled by the channel's
                    // decimal places.
                    if (IsFloatStringTarget())
                    {
                        showStr_N = ConvertToFloatStringBySettings();
                    }
                    ((Label)RefModeControl).Content = showStr_N;
                    ((TextBox)EditModeControl).Text = showStr_N;
                    break;
                case ValidMode.IP:
                    string show_IP = GetIpSettings(Settings.ID);
                    ((Label)RefModeControl).Content = show_IP;
                    ((TextBox)EditModeControl).Text = show_IP;
                    break;
                case ValidMode.MAC:
                    string show_MAC = GetMacSettings(Settings.ID);
                    ((Label)RefModeControl).Content = show_MAC;
                    ((TextBox)EditModeControl).Text = show_MAC;
                    break;
                case ValidMode.DROPDOWN:
                    // SelectedValue is matched against each entry's Key because SelectedValuePath
                    // is "Key". A stored value that is not among the keys leaves no selection, and
                    // the cast on the next line then throws.
                    int selectValue = int.Parse(Settings.Value);
                    ((ComboBox)EditModeControl).SelectedValue = selectValue;
                    string comboboxStr = ((KeyValuePair<int, string>)((ComboBox)EditModeControl).SelectedItem).Value;
                    ((Label)RefModeControl).Content = comboboxStr;
                    break;
                case ValidMode.ONOFF:
                    // Only ON_VALUE counts as on; any other integer shows as off.
                    int enumValue = int.Parse(Settings.Value);
                    bool indicator = false;
                    if (enumValue == Commons.Const.ON_VALUE)
                    {
                        indicator = true;
                    }
                    ((ToggleSwitch)EditModeControl).IsOn = indicator;
                    ((Label)RefModeControl).Content = BoolToOnOffString(Settings.ID, indicator);

                    // USB_TYPEC also colors its label by state: C_25 when on and C_01 when off.
                    if (Settings.ID == "USB_TYPEC")
                    {
                        if(indicator == true)
                        {
                            ((Label)RefModeControl).Foreground = (SolidColorBrush)Framework.GetResource("Colors.C_25");
                        }
                        else
                        {
                            ((Label)RefModeControl).Foreground = (SolidColorBrush)Framework.GetResource("Colors.C_01");
                        }
                    }

                    break;

                case ValidMode.TOGGLEBUTTON:
                    int unitValue;
                    // A value that does not parse leaves both controls unchanged; any parsed value
                    // other than UNIT_C shows Fahrenheit.
                    if (int.TryParse(Settings.Value, out unitValue))
                    {
                        if (unitValue == Commons.Const.UNIT_C)
                        {
                            ((ToggleButton)EditModeControl).IsChecked = true;
                            ((Label)RefModeControl).Content = "℃";
                        }
                        else
                        {
                            ((ToggleButton)EditModeControl).IsChecked = false;
                            ((Label)RefModeControl).Content = "℉";
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Converts the edit control's content into (setting ID, value) pairs to be written. IP and
        /// MAC rows give one pair per segment, and on a parse failure they give none and set error
        /// to a localized message. NUMBER text is passed through exactly as typed.
        /// </summary>
        public List<KeyValuePair<string, string>> ExtractValueList(out string error)
        {
            List<KeyValuePair<string, string>> ret = new List<KeyValuePair<string, string>>();
            error = string.Empty;
            if (Settings == null)
            {
                return ret;
            }
            switch (Mode)
            {
                case ValidMode.ASCII:
                case ValidMode.NUMBER:
                case ValidMode.UNICODE:
                    var kvp_arm = new KeyValuePair<string, string>(Settings.ID, ((TextBox)EditModeControl)?.Text);
                    ret.Add(kvp_arm);
                    break;
                case ValidMode.IP:
                    var kvp_arr_ip = DecompIP(((TextBox)EditModeControl)?.Text);
                    if (kvp_arr_ip == null)
                    {
                        error = Framework.GetString("SettingsScreen.Error.IPError");
                        break;
                    }
                    ret.AddRange(kvp_arr_ip);
                    break;
                case ValidMode.MAC:
                    var kvp_arr_mac = DecompMAC(((TextBox)EditModeControl)?.Text);
                    if (kvp_arr_mac == null)
                    {
                        error = Framework.GetString("SettingsScreen.Error.MACError");
                        break;
                    }
                    ret.AddRange(kvp_arr_mac);
                    break;
                case ValidMode.DROPDOWN:
                    // SelectedValue is the Key, so the pair carries the device integer rather than
                    // the shown label.
                    var kvp_arr_dd = new KeyValuePair<string, string>(Settings.ID, ((ComboBox)EditModeControl)?.SelectedValue?.ToString());
                    ret.Add(kvp_arr_dd);
                    break;
                case ValidMode.ONOFF:
                    int intOnOff = Commons.Const.OFF_VALUE;
                    if (((ToggleSwitch)EditModeControl).IsOn)
                    {
                        intOnOff = Commons.Const.ON_VALUE;
                    }
                    var kvp_arr_oo = new KeyValuePair<string, string>(Settings.ID, intOnOff.ToString());
                    ret.Add(kvp_arr_oo);
                    break;
                case ValidMode.TOGGLEBUTTON:
                    // The value comes from the button's Tag, not from its checked state.
                    var kvp_arr_tb = new KeyValuePair<string, string>(Settings.ID, ((ToggleButton)EditModeControl)?.Tag.ToString());
                    ret.Add(kvp_arr_tb);
                    break;
                default:
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Compares by reference and returns null when no row owns the control.
        /// </summary>
        public static InputFieldItem FindByInput(List<InputFieldItem> source, FrameworkElement inputCon)
        {
            return source.Find(n => n.EditModeControl == inputCon);
        }

        /// <summary>
        /// MAC text compares case-insensitively, so "0a-..." equals "0A-...". NUMBER text compares
        /// numerically, so "1.50" equals "1.5", and decimal.Parse throws on empty or non-numeric
        /// text. All other modes compare exactly.
        /// </summary>
        public bool CompareShowingValue(string originalString)
        {
            bool isIgnoreCase = false;
            if (Mode == ValidMode.MAC)
            {
                isIgnoreCase = true;
            }
            if (Mode == ValidMode.NUMBER)
            {
                if (decimal.Parse(InputedValue) == decimal.Parse(originalString))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if (string.Compare(InputedValue, originalString, isIgnoreCase) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The validation flag is set on the reference, caption and delimiter controls, but not on
        /// the edit control.
        /// </summary>
        public void ShowError(bool onOff, string message)
        {
            bool isValid = !onOff;
            Label errLabel = ((Label)ErrorControl);
            AttachedProperties.SetIsValidation(RefModeControl, isValid);
            AttachedProperties.SetIsValidation(LabelControl, isValid);
            AttachedProperties.SetIsValidation(DeliControl, isValid);
            if (onOff)
            {
                errLabel.Content = message;
                errLabel.Foreground = (SolidColorBrush)Framework.GetResource("Colors.C_25");
                errLabel.Visibility = Visibility.Visible;
            }
            else
            {
                errLabel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Checks only that the text is not empty.
        /// </summary>
        public bool SelfAsciiValidation()
        {
            if (String.IsNullOrEmpty(((TextBox)EditModeControl).Text))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Empty text fails, and a row without Settings passes. A non-zero sdp or a float data type
        /// sends the text down the double path; every other row is checked as an integer type.
        /// </summary>
        public bool SelfNumValidation(int sdp)
        {
            string showStr = ((TextBox)EditModeControl).Text;
            if (string.IsNullOrEmpty(showStr))
            {
                return false;
            }
            if (Settings == null)
            {
                return true;
            }
            if (sdp != 0 || (Settings.DataType == "Single" || Settings.DataType == "Double"))
            {
                double num;
                if (!double.TryParse(showStr, out num))
                {
                    return false;
                }
                // The shown value is scaled to the raw unit of the limits. For example, with sdp
                // 1, "12.3" becomes 123 and passes limits 0 to 1000.
                num *= Math.Pow(10, sdp);

                double min = double.Parse(Settings.LowerLimit);
                double max = double.Parse(Settings.UpperLimit);
                if (num < min || max < num)
                {
                    return false;
                }
                return true;
            }
            // Byte and UInt16 are parsed as uint, so only the stored limits bound them. Data types
            // not listed here pass without a check.
            switch (Settings.DataType)
            {
                case "Byte":
                case "UInt16":
                case "UInt32":
                    uint uintValue;
                    if (!uint.TryParse(showStr, out uintValue))
                    {
                        return false;
                    }
                    uint uint_min = uint.Parse(Settings.LowerLimit);
                    uint uint_max = uint.Parse(Settings.UpperLimit);
                    if (uintValue < uint_min || uint_max < uintValue)
                    {
                        return false;
                    }
                    return true;
                case "SByte":
                case "Int16":
                case "Int32":
                    int intValue;
                    if (int.TryParse(showStr, out intValue))
                    {
                        int int_min = int.Parse(Settings.LowerLimit);
                        int int_max = int.Parse(Settings.UpperLimit);
                        if (intValue < int_min || int_max < intValue)
                        {
                            return false;
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                default:
                    // DO NOT HAPPEN
                    return true;
            }
        }

        /// <summary>
        /// Turns shown decimal text back into the raw integer. For example, "12.34" with sdp 2
        /// gives 1234. Math.Round uses round-half-to-even, so 2.5 becomes 2. A result outside the
        /// int range is logged and gives an empty string, and double.Parse throws on text that is
        /// not a number.
        /// </summary>
        public string ConvertToIntStringFromFloatString(int sdp)
        {
            if (Mode != ValidMode.NUMBER)
            {
                return String.Empty;
            }
            double num = double.Parse(((TextBox)EditModeControl).Text);
            num = num * Math.Pow(10, sdp);
            if (num > int.MaxValue || num < int.MinValue)
            {
                Framework.Instance.LogManager.DebugLog(Framework.GetString("SettingsScreen.Error.IntError"));
                return String.Empty;
            }
            return ((int)Math.Round(num)).ToString();
        }

        /// <summary>
        /// Uses +1 and &gt;=, so the field holds at most UpperLimit - 1 characters; with a limit of
        /// 16, typing stops at 15.
        /// </summary>
        private bool IsAsciiText(object obj)
        {
            TextCompositionEventArgs e = obj as TextCompositionEventArgs;
            if (!(e?.Text).IsAsciiOnly())
            {
                return false;
            }
            int num = (int)(e.Source as TextBox)?.SelectionLength;
            if (((TextBox)EditModeControl).Text.Length + 1 - num >= int.Parse(Settings.UpperLimit))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Accepts an IP character only while the text minus the selection is shorter than
        /// IPSTRING_MAX.
        /// </summary>
        private bool IsIpInput(object obj)
        {
            TextCompositionEventArgs e = obj as TextCompositionEventArgs;
            if (!(e?.Text).IsIPElementInput())
            {
                return false;
            }
            int num = (int)(e.Source as TextBox)?.SelectionLength;
            if (((TextBox)EditModeControl).Text.Length - num >= Commons.Const.IPSTRING_MAX)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Without the +1 used for ASCII, typing is allowed up to exactly MACSTRING_MAX characters.
        /// </summary>
        private bool IsMACInput(object obj)
        {
            TextCompositionEventArgs e = obj as TextCompositionEventArgs;
            if (!(e?.Text).IsMACElementInput())
            {
                return false;
            }
            int num = (int)(e.Source as TextBox)?.SelectionLength;
            if (((TextBox)EditModeControl).Text.Length - num >= Commons.Const.MACSTRING_MAX)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The length cap is checked before the character set, so at 20 characters every input is
        /// refused.
        /// </summary>
        private bool IsNumberInput(object obj)
        {
            TextCompositionEventArgs e = obj as TextCompositionEventArgs;
            int num = (int)(e.Source as TextBox)?.SelectionLength;
            if (((TextBox)EditModeControl).Text.Length - num >= Const.NUM_FIELD_MAX_LENGTH)
            {
                return false;
            }
            if (e.Text.IsNumberInput())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clamps the text into the entry's limits for its data type and returns false when
        /// clamping changed the value. Empty text, a null Settings and text that does not parse all
        /// return true with the string unchanged. For example, Int16 limits -50 to 50 turn "-80"
        /// into "-50" and return false.
        /// </summary>
        private bool FixRangedNumber(int sdp, ref string fixedString)
        {
            if (fixedString == string.Empty)
            {
                return true;
            }
            if (Settings == null)
            {
                return true;
            }
            bool isAcceptable = true;
            switch (Settings.DataType)
            {
                case "Byte":
                case "UInt16":
                case "UInt32":
                    {
                        uint uintValue;
                        if (uint.TryParse(fixedString, out uintValue))
                        {
                            uint uint_max = uint.Parse(Settings.UpperLimit);
                            uint uint_min = uint.Parse(Settings.LowerLimit);
                            uint fixedInt = Math.Max(Math.Min(uintValue, uint_max), uint_min);
                            fixedString = fixedInt.ToString();
                            if (uintValue != fixedInt)
                            {
                                isAcceptable = false;
                            }
                        }
                    }
                    break;
                case "SByte":
                case "Int16":
                case "Int32":
                    {
                        int intValue;
                        if (int.TryParse(fixedString, out intValue))
                        {
                            int int_max = int.Parse(Settings.UpperLimit);
                            int int_min = int.Parse(Settings.LowerLimit);
                            int fixedInt = Math.Max(Math.Min(intValue, int_max), int_min);
                            fixedString = fixedInt.ToString();
                            if (intValue != fixedInt)
                            {
                                isAcceptable = false;
                            }
                        }
                    }
                    break;
                case "Single":
                case "Double":
                    {
                        double floatValue;
                        if (double.TryParse(fixedString, out floatValue))
                        {
                            // Float values are scaled by 10^sdp before clamping against the raw
                            // limits; fixedString receives the result scaled back, so AdjustText
                            // writes the shown (decimal) value into the box.
                            floatValue *= Math.Pow(10, sdp);
                            double float_max = double.Parse(Settings.UpperLimit);
                            double float_min = double.Parse(Settings.LowerLimit);
                            double fixedFloat = Math.Max(Math.Min(floatValue, float_max), float_min);
                            fixedString = (fixedFloat / Math.Pow(10, sdp)).ToString();
                            if (floatValue != fixedFloat)
                            {
                                isAcceptable = false;
                            }
                        }
                    }
                    break;
                default:
                    // DO NOT HAPPEN
                    break;
            }
            return isAcceptable;
        }
        /// <summary>
        /// Builds a fresh dictionary for each box, holding the device value and its localized text.
        /// SelectedValuePath "Key" makes SelectedValue the device integer, and DisplayMemberPath
        /// "Value" shows the text.
        /// </summary>
        private void InitializeComboBox(ComboBox dest, string ID)
        {
            Dictionary<int, string> srcDic = CHOICES_DIC[ID];
            Dictionary<int, string> targetDic = new Dictionary<int, string>();
            foreach (var kvp in srcDic)
            {
                targetDic.Add(kvp.Key, (string)Framework.GetResource(kvp.Value));
            }
            dest.ItemsSource = targetDic;
            dest.SelectedValuePath = "Key";
            dest.DisplayMemberPath = "Value";
        }

        private string GetIpSettings(string id)
        {
            string ret = "...";
            string[] ar = SEG_DIC[id];

            if (ar != null)
            {
                ret = string.Empty;
                for (int i = 0; i < 4; i++)
                {
                    byte seg = byte.Parse(DataSource.Find(n => n.ID == ar[i]).Value);
                    ret += seg.ToString();
                    if (i != 3)
                    {
                        ret += ".";
                    }
                }
            }
            return ret;
        }

        private List<KeyValuePair<string, string>> DecompIP(string src)
        {
            List<KeyValuePair<string, string>> ret = null;

            string[] args = SEG_DIC[Settings.ID];
            List<string> validParts = new List<string>();

            if (args != null)
            {
                if (string.IsNullOrEmpty(src))
                {
                    return ret;
                }
                if (src.Length < 7 || src.Length > Commons.Const.IPSTRING_MAX)
                {
                    return ret;
                }

                Match m = Regex.Match(src, "^(\\d+)\\.(\\d+)\\.(\\d+)\\.(\\d+)$");
                if (!m.Success)
                {
                    return ret;
                }

                for (int i = 1; i < 5; i++)
                {
                    byte dest = 0;
                    if (byte.TryParse(m.Groups[i].Value, out dest))
                    {
                        validParts.Add(m.Groups[i].Value);
                    }
                }

                if (validParts.Count == 4)
                {
                    ret = new List<KeyValuePair<string, string>>();
                    for (int i = 0; i < 4; i++)
                    {
                        ret.Add(new KeyValuePair<string, string>(args[i], validParts[i]));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// PhysicalAddress.Parse throws on malformed text, which ends in the catch and a null
        /// result. An address with fewer bytes than segment IDs also lands there when indexing
        /// fails. Each byte is written in decimal, so "0A" becomes "10".
        /// </summary>
        private List<KeyValuePair<string, string>> DecompMAC(string src)
        {
            List<KeyValuePair<string, string>> ret = null;

            string[] args = SEG_DIC[Settings.ID];

            if (args != null)
            {
                try
                {
                    byte[] ar = PhysicalAddress.Parse(src.ToUpper()).GetAddressBytes();
                    ret = new List<KeyValuePair<string, string>>();
                    for (int i = 0; i < args.Length; i++)
                    {
                        ret.Add(new KeyValuePair<string, string>(args[i], ar[i].ToString()));
                    }
                }
                catch
                {
                    ret = null;
                }
            }
            return ret;
        }

        /// <summary>
        /// Shows each segment as two uppercase hex digits joined by '-', so 10 becomes "0A";
        /// DecompMAC reads the same form back.
        /// </summary>
        private string GetMacSettings(string id)
        {
            string ret = "...";
            string[] ar = SEG_DIC[id];

            if (ar != null)
            {
                ret = string.Empty;
                for (int i = 0; i < 6; i++)
                {
                    var val = DataSource.Find(n => n.ID == ar[i]).Value;
                    byte seg = byte.Parse(val);
                    ret += seg.ToString("X2");
                    if (i != 5)
                    {
                        ret += "-";
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// USB_TYPEC uses localized labels for its two states; every other ID gets the literal ON
        /// or OFF.
        /// </summary>
        private string BoolToOnOffString(string id,bool isOn)
        {
            if (id == "USB_TYPEC")
            {
                if (isOn)
                {
                    return Framework.GetString("CommControl.UsbTypeC_1");
                }
                else
                {
                    return Framework.GetString("CommControl.UsbTypeC_0");
                }
            }
            else
            {
                if (isOn)
                {
                    return "ON";
                }
                else
                {
                    return "OFF";
                }
            }
        }

        /// <summary>
        /// 初期値の場合に置き換える文字
        /// </summary>

        private bool GetShowingString(string rid, ref string showingString)
        {
            // Any other ID, or a value that differs from DefaultIdAndPass, returns false and
            // leaves the string as it was.
            if(rid != Const.PASSWORD_RID && rid != Const.USERID_RID)
            {
                return false;
            }
            if(showingString != Commons.Const.DefaultIdAndPass)
            {
                return false;
            }
            if (rid == Const.USERID_RID)
            {
                showingString = Framework.GetString("CommControl.DefaultUserIDGuide");
            }
            else
            {
                showingString = Framework.GetString("CommControl.DefaultPasswordGuide");
            }
            return true;

        }

        /// <summary>
        /// Finds the decimal places used to show RH and RL for channel Ch. The IN_CHn value selects
        /// an entry in SIGNAL_RANGE_DIC, and Range1 is used unless the input is a temperature whose
        /// UNIT_CHn equals UNIT_F, which selects Range2. A missing IN_CHn is logged and gives 0.
        /// </summary>
        private int GetRangeSDP()
        {
            string chName = "CH" + Ch.ToString();
            string inTypeName = "IN_" + chName;
            string unitName = "UNIT_" + chName;
            Settings inputTypeSet = DataSource.Find(n => n.ID == inTypeName);
            if (inputTypeSet == null)
            {
                Framework.Instance.LogManager.DebugLog("入力種別未確定");
                return 0;
            }
            InputSignalType range = Commons.Const.SIGNAL_RANGE_DIC[int.Parse(inputTypeSet.Value)];
            SignalRange showRange = range.Range1;
            if (InputSignalType.IsTemperatureInput(range))
            {
                var unit = DataSource.Find(n => n.ID == unitName).Value;
                if (unit == Commons.Const.UNIT_F.ToString())
                {
                    showRange = range.Range2;
                }
            }
            return showRange.PointPosition;
        }

        private string ConvertToFloatStringBySettings()
        {
            string sdpString = "SDP_CH" + Ch.ToString();
            // The channel's SDP_CHn value is the default. RH and RL rows replace it with the
            // range's decimal places, and other rows get it from SettingsUpdater.GetSdp.
            int sdpIntValue = int.Parse(DataSource.Find(n => n.ID == sdpString)?.Value);
            if (ItemID == "RH_CH" + Ch.ToString() || ItemID == "RL_CH" + Ch.ToString())
            {
                sdpIntValue = GetRangeSDP();
            }
            else
            {
                sdpIntValue = Framework.Instance.TaskManager.SettingsUpdater.GetSdp(Ch, ItemID, sdpIntValue);
            }
            // The raw integer is scaled down by the decimal places; a stored 1234 with sdp 2
            // becomes 12.34 before formatting.
            decimal decVal = int.Parse(Settings?.Value) * (decimal)Math.Pow(0.1, sdpIntValue);
            return Util.ConvertToFloatString(sdpIntValue, decVal);
        }

        /// <summary>
        /// Input-type choices shared by IN_CH1 to IN_CH8. The keys are not contiguous (7, 12, 13
        /// and 20 are absent), so a stored value among them finds no entry. Static fields are
        /// initialized before any instance field initializer runs, so CHOICES_DIC can refer to
        /// these fields even though they are declared after it.
        /// </summary>
        private static Dictionary<int, string> CHOICES_INPUTTYPE_DIC = new Dictionary<int, string>
        {
            {0, "SettingsScreen.Choices.IN_CHn_0"},
            {1, "SettingsScreen.Choices.IN_CHn_1"},
            {2, "SettingsScreen.Choices.IN_CHn_2"},
            {3, "SettingsScreen.Choices.IN_CHn_3"},
            {4, "SettingsScreen.Choices.IN_CHn_4"},
            {5, "SettingsScreen.Choices.IN_CHn_5"},
            {6, "SettingsScreen.Choices.IN_CHn_6"},
            {8, "SettingsScreen.Choices.IN_CHn_8"},
            {9, "SettingsScreen.Choices.IN_CHn_9"},
            {10, "SettingsScreen.Choices.IN_CHn_10"},
            {11, "SettingsScreen.Choices.IN_CHn_11"},
            {14, "SettingsScreen.Choices.IN_CHn_14"},
            {15, "SettingsScreen.Choices.IN_CHn_15"},
            {16, "SettingsScreen.Choices.IN_CHn_16"},
            {17, "SettingsScreen.Choices.IN_CHn_17"},
            {18, "SettingsScreen.Choices.IN_CHn_18"},
            {19, "SettingsScreen.Choices.IN_CHn_19"},
            {21, "SettingsScreen.Choices.IN_CHn_21"},
            {22, "SettingsScreen.Choices.IN_CHn_22"},
            {23, "SettingsScreen.Choices.IN_CHn_23"},
            {24, "SettingsScreen.Choices.IN_CHn_24"},
            {25, "SettingsScreen.Choices.IN_CHn_25"},
            {26, "SettingsScreen.Choices.IN_CHn_26"},
            {27, "SettingsScreen.Choices.IN_CHn_27"},
            {28, "SettingsScreen.Choices.IN_CHn_28"},
            {29, "SettingsScreen.Choices.IN_CHn_29"},
        };

        /// <summary>
        /// Three burnout choices shared by BSL_CH1 to BSL_CH8.
        /// </summary>
        private static Dictionary<int, string> CHOICES_BURNOUT_DIC = new Dictionary<int, string>
        {
            {0, "SettingsScreen.Choices.BSL_CHn_0"},
            {1, "SettingsScreen.Choices.BSL_CHn_1"},
            {2, "SettingsScreen.Choices.BSL_CHn_2"},
        };

        /// <summary>
        /// Three choices shared by FREQ_CH1 to FREQ_CH8.
        /// </summary>
        private static Dictionary<int, string> CHOICES_FREQ_DIC = new Dictionary<int, string>
        {
            {0, "SettingsScreen.Choices.FREQ_CHn_0"},
            {1, "SettingsScreen.Choices.FREQ_CHn_1"},
            {2, "SettingsScreen.Choices.FREQ_CHn_2"},
        };

        /// <summary>
        /// Choices for SDP_CH1 to SDP_CH8. The selected key is the value
        /// ConvertToFloatStringBySettings later parses as the channel's decimal places.
        /// </summary>
        private static Dictionary<int, string> CHOICES_SDP_DIC = new Dictionary<int, string>
        {
            {0, "SettingsScreen.Choices.SDP_CHn_0"},
            {1, "SettingsScreen.Choices.SDP_CHn_1"},
            {2, "SettingsScreen.Choices.SDP_CHn_2"},
            {3, "SettingsScreen.Choices.SDP_CHn_3"},
            {4, "SettingsScreen.Choices.SDP_CHn_4"},
        };

    }
}
