/*
 * A WPF user control that shows live channel data as a Windows Forms line chart, with one series
 * per channel, a tab per channel showing its latest value, and a checkbox per channel that turns
 * its line on or off. Show() reads per-channel settings from the Monitor task and refreshes the
 * tabs. It then corrects the checkbox and tab selection, starts monitoring and starts a timer. On
 * each tick, work is sent to the UI dispatcher, which rebuilds the whole chart from Monitor's
 * buffers under its lock and then updates the tab values. The time-range toggle buttons swap in
 * another XaxisSettings entry, which reconfigures Monitor, the timer and the X axis. The chosen
 * range, tab and checked channels live in a static SettingsOnScreen object, so every instance in
 * the process shares them, and they are reapplied by the constructor and by ResetUiState.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms.DataVisualization.Charting;
using Welbetor.VZeroSettings.Commons;
using Welbetor.VZeroSettings.Managers.TaskManager;

namespace Welbetor.VZeroSettings.Screens.MonitorScreen.Views
{
    /// <summary>
    /// MonitorControl.xaml の相互作用ロジック
    /// </summary>
    public partial class MonitorControl : UserControl
    {
        /// <summary>
        /// Xaxisの設定
        /// 画面選択行数分の配列を定義
        /// </summary>
        private static readonly XaxisSettings[] XAXIS_SETTINGS_ARRAY = new XaxisSettings[]
        {
            new XaxisSettings { FullRange = 10000, StepRange = 100, RedrawInterval = 100},
            new XaxisSettings { FullRange = 60000, StepRange = 200, RedrawInterval = 200},
            new XaxisSettings { FullRange = 300000, StepRange = 500, RedrawInterval = 1000},
            new XaxisSettings { FullRange = 600000, StepRange = 500, RedrawInterval = 1000}
        };

        /// <summary>
        /// プロット情報
        /// </summary>
        private static readonly PlotInfo[] PLOTINFO_LIST = new PlotInfo[]
        {
            new PlotInfo { Name = "Plot1", ColorResourceName = "Colors.C_51.Color"},
            new PlotInfo { Name = "Plot2", ColorResourceName = "Colors.C_52.Color"},
            new PlotInfo { Name = "Plot3", ColorResourceName = "Colors.C_53.Color"},
            new PlotInfo { Name = "Plot4", ColorResourceName = "Colors.C_54.Color"},
            new PlotInfo { Name = "Plot5", ColorResourceName = "Colors.C_55.Color"},
            new PlotInfo { Name = "Plot6", ColorResourceName = "Colors.C_56.Color"},
            new PlotInfo { Name = "Plot7", ColorResourceName = "Colors.C_57.Color"},
            new PlotInfo { Name = "Plot8", ColorResourceName = "Colors.C_00.Color"},
        };


        /// <summary>
        /// Layout constants. X_DIV_NUM and Y_DIV_NUM are the number of grid divisions, and the two
        /// border widths are the line thickness of a shown series and of the series whose tab is
        /// selected.
        /// </summary>
        private static class Const
        {
            public static int X_DIV_NUM = 10;
            public static int Y_DIV_NUM = 10;
            public static int BORDER_WIDTH_NORMAL = 1;
            public static int BORDER_WIDTH_SELECTED = 3;
            /// <summary>
            /// Composite format for the scale label; ToggleButton_Checked fills it with the seconds
            /// per X division.
            /// </summary>
            public static string X_LABEL = "{0}s/div";
            /// <summary>
            /// Pixels subtracted from the window width in ForceSizeChanged to size the chart host.
            /// </summary>
            public static int WIDTH_OFFSET = 300;
        }


        /// <summary>
        /// The time ranges, declared in the same order as XAXIS_SETTINGS_ARRAY, although
        /// ToggleButton_Checked picks array entries by explicit index rather than by casting this
        /// enum.
        /// </summary>
        private enum XRangeEnum
        {
            x10s,
            x60s,
            x300s,
            x600s
        }

        /// <summary>
        /// Xaxis設定
        /// </summary>
        private class XaxisSettings
        {

            /// <summary>
            /// 全プロット分の時間幅
            /// </summary>
            public int FullRange { get; set; }

            /// <summary>
            /// プロットの間隔[msec]
            /// </summary>
            public int StepRange { get; set; }

            /// <summary>
            /// X方向のプロット数
            /// </summary>
            public int PlotNum
            {
                // Adds one so that both ends of the range get a point. For the 10 s entry, 10000 /
                // 100 + 1 = 101 points, which is also the initial mDataNum.
                get { return FullRange / StepRange + 1; }
            }

            /// <summary>
            /// X軸最大値
            /// </summary>
            public double XMaxValue
            {
                get { return FullRange / Commons.Const.MS_TO_S; }
            }

            /// <summary>
            /// プロット間隔[sec]
            /// </summary>
            public double XSpanInSec
            {
                // The cast makes the division floating point, so a step shorter than the unit of
                // MS_TO_S keeps its fraction instead of truncating to zero.
                get { return (double)StepRange / Commons.Const.MS_TO_S; }
            }

            /// <summary>
            /// プロットの再描画間隔
            /// </summary>
            public int RedrawInterval { get; set; }

        }

        /// <summary>
        /// 画面上の設定保存用
        /// </summary>
        private class SettingsOnScreen
        {
            /// <summary>
            /// 選択されているタブの番号
            /// </summary>
            public int SelectedChannelIndex { get; set; }
            /// <summary>
            /// 縦線表示間隔
            /// </summary>
            public XRangeEnum SelectedTime { get; set; }
            /// <summary>
            /// グラフ表示チェック状態
            /// </summary>
            public List<bool> CheckedList { get; set; }

            /// <summary>
            /// Defaults are first tab, 10 s range and only the first channel checked. CheckedList
            /// gets one entry per channel, and ApplyScreenSettings and the checkbox handlers index
            /// it by channel index.
            /// </summary>
            public SettingsOnScreen()
            {
                SelectedChannelIndex = 0;
                SelectedTime = XRangeEnum.x10s;
                CheckedList = new List<bool>();
                for (int index = 0; index < Commons.Const.ChannelMax; index++)
                {
                    CheckedList.Add(false);
                }

                CheckedList[0] = true;
            }

            /// <summary>
            /// Restores the same defaults as the constructor but reuses the existing list, so its
            /// length stays at the channel count.
            /// </summary>
            public void Clear()
            {
                SelectedChannelIndex = 0;
                SelectedTime = XRangeEnum.x10s;
                for (int index = 0; index < CheckedList.Count; index++)
                {
                    CheckedList[index] = false;
                }
                CheckedList[0] = true;
            }
        }


        /// <summary>
        /// プロット情報
        /// </summary>
        private struct PlotInfo
        {
            /// <summary>
            /// Series name used as the key into uiChart.Series, together with the resource key of
            /// its line colour.
            /// </summary>
            public string Name;
            public string ColorResourceName;
        }

        /// <summary>
        /// 描画タイマー
        /// </summary>
        private Timer mRedrawTimer;
        /// <summary>
        /// Starts as the timer interval in milliseconds and is passed to StartMonitoring. After a
        /// range change it holds the new StepRange, while the timer itself runs at RedrawInterval.
        /// </summary>
        private int mRedrawInterval = 100;

        /// <summary>
        /// チャンネル毎設定のディクショナリ
        /// </summary>
        private Dictionary<int, ChSettings> mSettingsDic;

        /// <summary>
        /// Number of samples per channel that UpdatePlot reads and that Monitor is asked to keep.
        /// 101 matches PlotNum of the 10 s settings.
        /// </summary>
        private int mDataNum = 101;

        /// <summary>
        /// X distance between consecutive plotted points, in the units of the X axis. It is set
        /// from XSpanInSec.
        /// </summary>
        private double mPlotSpan = 1;

        /// <summary>
        /// X axis maximum, and the Y range of the selected channel. UpdateYRange replaces the two Y
        /// values from the channel settings dictionary.
        /// </summary>
        private int mAxisXMax = 100;
        private decimal mAxisYMax = 10;
        private decimal mAxisYMin = -10;

        /// <summary>
        /// 画面で設定可能なパラメータ
        /// （プロセス実行中は保持する）
        /// </summary>
        private static SettingsOnScreen mScreenSettings = new SettingsOnScreen();

        /// <summary>
        /// チェックボックスのリスト
        /// </summary>
        private List<CheckBox> ChannelCheckBoxList;

        /// <summary>
        /// 最新の設定情報
        /// </summary>
        private Monitor MonitorManager;


        /// <summary>
        /// チャンネル選択用のタブのコンテンツ
        /// </summary>
        public ObservableCollection<StandardTabItemContent> ChannelSelectTabItemContentList { get; set; } = new ObservableCollection<StandardTabItemContent>();

        /// <summary>
        /// チャンネルモニタリンググラフエリアのタブのコンテンツ
        /// </summary>
        public ObservableCollection<StandardTabItemContent> MonitorTabItemContentList { get; set; } = new ObservableCollection<StandardTabItemContent>();

        /// <summary>
        /// The order matters. The checkbox list and the tab contents must exist before
        /// ApplyScreenSettings indexes them, and the timer is created stopped so nothing redraws
        /// until Show() starts it.
        /// </summary>
        public MonitorControl()
        {
            InitializeComponent();

            // Position i in this list is channel i + 1, the same mapping used for tabs,
            // CheckedList and PLOTINFO_LIST.
            ChannelCheckBoxList = new List<CheckBox> { uiCheckCH1, uiCheckCH2, uiCheckCH3, uiCheckCH4, uiCheckCH5, uiCheckCH6, uiCheckCH7, uiCheckCH8 };

            //チャンネル選択用タブの表示を作成
            CreateChTab();

            //本ユーザーコントロールのDataContextに、
            //本ユーザーコントロールを設定してバインディング。
            DataContext = this;

            // AutoReset keeps the timer firing repeatedly. Its Elapsed handler runs off the UI
            // thread and only queues the redraw on the dispatcher.
            mRedrawTimer = new Timer(mRedrawInterval);
            mRedrawTimer.AutoReset = true;
            mRedrawTimer.Elapsed += RedrawRequest;
            mRedrawTimer.Stop();

            //画面で維持する情報を画面に反映
            ApplyScreenSettings(mScreenSettings);
        }

        /// <summary>
        /// 画面をアクティブにする
        /// </summary>
        public void Show()
        {
            // Monitor may be null. The null-conditional calls below are then skipped, and
            // mSettingsDic becomes null, so UpdateYRange keeps the previous Y range.
            MonitorManager = Framework.Instance.TaskManager.Monitor;

            //現在のチャンネル状態を取得
            MonitorManager?.GetCurrentChStatus();

            //ch毎の設定をもらう
            mSettingsDic = MonitorManager?.GetMonitorChSettings();

            //タブ表示を初期化
            InitializeChTab();

            //タブの表示を更新
            UpdateChTab();

            // Runs after InitializeChTab because it reads the TabItemIsEnabled values that
            // InitializeChTab has just refreshed, and it sets the Y range for the tab it ends up
            // selecting.
            FixSelectionState();

            //監視開始
            MonitorManager?.StartMonitoring(mDataNum,mRedrawInterval);

            //描画タイマー開始
            mRedrawTimer?.Start();
        }

        /// <summary>
        /// 画面をノンアクティブにする
        /// </summary>
        public void Hide()
        {
            // Stops the redraw timer before monitoring so that no new redraw is requested once
            // monitoring stops. Show() restarts both.
            mRedrawTimer?.Stop();
            MonitorManager?.StopMonitoring();
        }

        /// <summary>
        /// ウィンドウサイズ変更時の呼び出し。
        /// </summary>
        /// <param name="size"></param>
        public void ForceSizeChanged(System.Drawing.Size size)
        {
            //ウィンドウ幅からマージン幅を引いた値を反映
            uiFormsHost.Width = size.Width - Const.WIDTH_OFFSET;
        }

        /// <summary>
        /// UI関連の状態をリセットする
        /// </summary>
        public void ResetUiState()
        {
            //タブ表示をすべて非表示にする
            foreach (StandardTabItemContent channelContent in ChannelSelectTabItemContentList)
            {
                // The channel number is 1-based, so index = channel - 1 into the checkbox list.
                // Every tab is cleared and disabled, and every checkbox is unchecked and disabled.
                var targetChannel = channelContent.Channel;
                channelContent.TagName = "";
                channelContent.TabItemIsEnabled = false;

                var targetChannelIndex = targetChannel - 1;
                ChannelCheckBoxList[targetChannelIndex].IsChecked = false;
                ChannelCheckBoxList[targetChannelIndex].IsEnabled = false;

                // A tab whose SDP ends up at 0 makes GetFormatString fall back to "{0}" for Y
                // labels.
                channelContent.MonitorUnit = "";

                //SDPの設定が存在すればリセットする
                var setting = Framework.Instance.SettingsManager.FindSettingByIDLocal($"SDP_CH{targetChannel}");
                // Only channels that have an SDP setting get their decimal-place count reset to 0;
                // the others keep their value.
                if (setting != null)
                {
                    channelContent.MonitorSDP = 0;
                }
            }

            //画面で維持する情報もクリア
            mScreenSettings.Clear();

            //画面で維持する情報を画面に反映
            ApplyScreenSettings(mScreenSettings);

        }



        /// <summary>
        /// チャンネル選択用のタブを作成
        /// </summary>
        /// <returns>成功 true/失敗 false</returns>
        private bool CreateChTab()
        {
            // Builds one tab entry per channel, numbered from 1 and labelled with that number
            // until InitializeChTab replaces the label with the channel tag. It always returns
            // true.
            for (int channel = 1; channel <= Commons.Const.ChannelMax; channel++)
            {
                //チャンネル選択用のタブの見え方を規定しているクラスを初期化して
                //グローバルなチャンネル選択用のタブコンテンツリストに追加
                ChannelSelectTabItemContentList.Add(new StandardTabItemContent { Channel = channel, TagName = channel.ToString(), ContentUI = null });
            }

            return true;
        }

        /// <summary>
        /// チャンネルのタブを表示
        /// </summary>
        private void InitializeChTab()
        {
            foreach (StandardTabItemContent channelContent in ChannelSelectTabItemContentList)
            {
                var targetChannel = channelContent.Channel;
                // A tab and its checkbox become usable only when the channel is enabled in the
                // local settings, and the monitor value is shown only for enabled tabs.
                channelContent.TabItemIsEnabled = Framework.Instance.SettingsManager.IsChEnabledLocal(targetChannel);
                channelContent.TagName = Framework.Instance.SettingsManager.GetChTagLocal(targetChannel);

                var targetChannelIndex = targetChannel - 1;
                ChannelCheckBoxList[targetChannelIndex].IsEnabled = channelContent.TabItemIsEnabled;
                channelContent.ShowMonitorValue = channelContent.TabItemIsEnabled;

                var unitType = Framework.Instance.SettingsManager.GetChUnitTypeLocal(targetChannel);
                channelContent.MonitorUnit = Util.GetUnitString(unitType);

                //SDPの設定があれば、チャンネル毎のタブに反映
                var setting = Framework.Instance.SettingsManager.FindSettingByIDLocal($"SDP_CH{targetChannel}");
                if (setting != null)
                {
                    // Int32.Parse throws a FormatException if the stored SDP value is not an
                    // integer.
                    channelContent.MonitorSDP = Int32.Parse(setting.Value);
                }
            }
        }

        /// <summary>
        /// タブの表示を更新
        /// </summary>
        private void UpdateChTab()
        {
            // Leaves the tabs unchanged while there is no Monitor or no value buffer yet.
            if (MonitorManager?.ValueBuffer == null)
            {
                return;
            }

            // The index of the newest sample is taken from channel 0's buffer and used for every
            // channel. For example, a 101-sample buffer gives index 100.
            var lastIndex = MonitorManager?.ValueBuffer[0]?.Length - 1;

            foreach (StandardTabItemContent tabContent in ChannelSelectTabItemContentList)
            {
                int channel = tabContent.Channel;
                int index = channel - 1;

                // A non-empty error string hides the value. Otherwise the value shows only for
                // enabled tabs, and it is the newest sample of that channel.
                tabContent.ErrorStatus = MonitorManager?.GetErrorString(channel);
                //エラー状態
                if (string.IsNullOrEmpty(tabContent.ErrorStatus))
                {
                    //エラーではなくて
                    if (tabContent.TabItemIsEnabled)
                    {
                        //channelがタブが有効状態なら
                        tabContent.ShowMonitorValue = true;

                        //最新の値を設定
                        tabContent.MonitorValue = MonitorManager.ValueBuffer[index][lastIndex.Value];
                    }
                    else
                    {
                        //channelがタブが無効状態なら
                        tabContent.ShowMonitorValue = false;
                    }
                }
                else
                {
                    //エラーがあれは表示しない
                    tabContent.ShowMonitorValue = false;
                }

            }
        }


        /// <summary>
        /// 各コントロールの状態を適正状態にする
        /// </summary>
        /// <remarks>
        /// 無効なチャンネルをcheckedにしようとしたときの補正
        /// 全チャンネルが未チェックになってしまったときの補正
        /// CHOFFから表示可能に変わったときのタブ選択状態補正
        /// Ｙ軸レンジ補正
        /// </remarks>
        private void FixSelectionState()
        {
            //チェック無し状態
            bool isAllForcedEnable = true;

            //Channel数分だけ分回す
            for (int index = 0; index < Commons.Const.ChannelMax; index++)
            {
                //チャンネル番号を算出
                int channel = index + 1;

                //対象のチャンネルが設定されている状態か
                bool enabled = Framework.Instance.SettingsManager.IsChEnabledLocal(channel);

                //無効なチャンネルをcheckedにしようとしたときの補正
                if (!enabled)
                {
                    //対象のチャンネルが設定されていない場合は
                    //強制的にチェックを外す
                    ChannelCheckBoxList[index].IsChecked = false;
                }

                //チェック有りであるならば、
                if (ChannelCheckBoxList[index].IsChecked.Value)
                {
                    //チェック無し状態ではない
                    isAllForcedEnable = false;
                }
            }

            //全チャンネルが未チェックになってしまったときの補正
            if (isAllForcedEnable == true)
            {
                //Channel数分だけ分回す
                for (int index = 0; index < Commons.Const.ChannelMax; index++)
                {
                    //チェックボックスが有効な状態である場合
                    if (ChannelCheckBoxList[index].IsEnabled)
                    {
                        //チェックボックスのステータスを
                        //チェック済み状態にし
                        ChannelCheckBoxList[index].IsChecked = true;
                        // Only the first enabled checkbox is checked, so that at least one line
                        // stays visible when every channel would otherwise be unchecked.
                        break;
                    }
                }
            }


            //CHOFFから表示可能に変わったときのタブ選択状態補正
            if (!ChannelSelectTabItemContentList[uiChannelSelectTab.SelectedIndex].TabItemIsEnabled)
            {
                //先頭から有効なタブを探して選択する
                for (int index = 0; index < Commons.Const.ChannelMax; index++)
                {
                    //Chタブの有効状態
                    bool isEnabled = ChannelSelectTabItemContentList[index].TabItemIsEnabled;
                    if (isEnabled)
                    {
                        uiChannelSelectTab.SelectedIndex = index;
                        break;
                    }
                }
            }

            //Ｙ軸レンジ反映
            UpdateYRange(uiChannelSelectTab.SelectedIndex + 1);
        }


        /// <summary>
        /// グラフ初期化
        /// </summary>
        private void InitializeGraph()
        {
            //ChartArea設定
            uiChart.ChartAreas.Add("Initialize");

            //スケールエリアの背景色
            uiChart.ChartAreas["Initialize"].BackColor = ((System.Drawing.Color)Framework.GetResource("Colors.C_99.Color"));
        }


        /// <summary>
        /// プロッットを更新
        /// </summary>
        private void UpdatePlot()
        {
            // The start time is used at the end of the method to log a redraw that took longer
            // than the timer interval.
            DateTime start = DateTime.Now;
            TimeSpan diff = new TimeSpan(0);

            //Yレンジの1/20(5%分)
            decimal plusMinus5p = (mAxisYMax - mAxisYMin) * 0.05m;

            //onの時間レンジのMax
            decimal onRangeMax = mAxisYMax + plusMinus5p;
            //onの時間レンジのMin
            decimal onRangeMin = mAxisYMin - plusMinus5p;

            //OffRangeMaxが枠下に入ってしまう場合に表示がおかしくなるのを回避
            decimal tempMax = onRangeMax + plusMinus5p * 2m;
            // Worked example with Y max 10 and min -10: the margin is 1, the on range is -11 to
            // 11, and the axis spans -13 to 13. That leaves a 2-unit band above and below the on
            // range, where out-of-range samples are drawn.
            decimal tempMin = onRangeMin - plusMinus5p * 2m;


            //offの時間レンジのMax
            decimal offRangeMax = tempMax;
            //offの時間レンジのMin
            decimal offRangeMin = tempMin;
            // Width of each outer band, which is two margins. In the example above it is -11 -
            // (-13) = 2.
            decimal offStripWidth = onRangeMin - offRangeMin;

            //プロット領域背景
            uiChart.BackColor = Util.MediaColorToDrawingColor((Color)Framework.GetResource("Colors.C_09.Color"));

            //既存プロットを破棄
            uiChart.Series.Clear();
            //既存プロット領域を破棄
            uiChart.ChartAreas.Clear();

            //プロット領域基本情報
            uiChart.ChartAreas.Add("Chart1");

            //プロット領域背景
            uiChart.ChartAreas["Chart1"].BackColor = Util.MediaColorToDrawingColor((Color)Framework.GetResource("Colors.C_99.Color"));
            //プロット領域枠の色
            uiChart.ChartAreas["Chart1"].BorderColor = Util.MediaColorToDrawingColor((Color)Framework.GetResource("Colors.C_07.Color"));

            //X軸の線を消す
            uiChart.ChartAreas["Chart1"].AxisX.LineWidth = 0;

            uiChart.ChartAreas["Chart1"].AxisX.MajorTickMark.Enabled = false;/*横の目盛線を消す*/

            //タテの補助線
            uiChart.ChartAreas["Chart1"].AxisX.MajorGrid.LineColor = Util.MediaColorToDrawingColor((Color)Framework.GetResource("Colors.C_07.Color"));
            uiChart.ChartAreas["Chart1"].AxisX.MajorGrid.LineWidth = 2; /*線の太さ*/
            uiChart.ChartAreas["Chart1"].AxisX.MajorGrid.Enabled = true; /*主グリッドを表示*/
            uiChart.ChartAreas["Chart1"].AxisX.MinorGrid.Enabled = false; /*細かい補助線非表示*/

            //X軸のレンジ指定
            uiChart.ChartAreas["Chart1"].AxisX.Minimum = 0;
            // The X axis runs from 0 to mAxisXMax. The interval uses integer division, so a
            // maximum of 60 gives a major grid line every 6 units, ten divisions in all.
            uiChart.ChartAreas["Chart1"].AxisX.Maximum = mAxisXMax;
            //X軸の値のインターバル（間隔）を指定
            uiChart.ChartAreas["Chart1"].AxisX.Interval = mAxisXMax / Const.X_DIV_NUM;

            uiChart.ChartAreas["Chart1"].AxisX.LabelStyle.Enabled = false; /*横の数字を消す*/

            /********************Ｙ軸************************/
            uiChart.ChartAreas["Chart1"].AxisY.LabelStyle.Enabled = true;
            // The Y axis includes both outer bands. Labels use the selected channel's decimal
            // places from GetFormatString.
            uiChart.ChartAreas["Chart1"].AxisY.Minimum = (double)offRangeMin;
            uiChart.ChartAreas["Chart1"].AxisY.Maximum = (double)offRangeMax;

            uiChart.ChartAreas["Chart1"].AxisY.LabelStyle.Format = GetFormatString();

            //☆メジャーグリッド間の間隔はYレンジの2等分
            uiChart.ChartAreas["Chart1"].AxisY.Interval = (double)(mAxisYMax - mAxisYMin) / 2;
            //☆目盛りの位置をY方向にずらす。
            uiChart.ChartAreas["Chart1"].AxisY.IntervalOffset = (double)(mAxisYMin - offRangeMin);

            // The major Y grid and labels fall at the range minimum, middle and maximum. In the
            // example, an interval of 10 and an offset of -10 - (-13) = 3 put them at -10, 0 and
            // 10.
            uiChart.ChartAreas["Chart1"].AxisY.LineWidth = 1;


            /***********************中間補助線*****************************/
            System.Windows.Forms.DataVisualization.Charting.StripLine stripLine = new System.Windows.Forms.DataVisualization.Charting.StripLine()
            {
                //細かい目盛り間隔（補助線の間隔）を指定
                Interval = (double)(mAxisYMax - mAxisYMin) / Const.Y_DIV_NUM,
                //☆一番下の目盛りの位置をY方向にずらす。
                IntervalOffset = (double)(mAxisYMin - offRangeMin - 2 * plusMinus5p),
                //線の太さ調整
                BorderWidth = 2,
                //補助線の色
                BorderColor = Util.MediaColorToDrawingColor((Color)Framework.GetResource("Colors.C_07.Color")),
            };

            // The fine lines are a tenth of the Y range apart. In the example the offset is 3 - 2
            // = 1 from -13, so they fall at -12, -10 and so on up to 12.
            uiChart.ChartAreas["Chart1"].AxisY.StripLines.Add(stripLine);
            /***********************中間補助線*****************************/




            /***********************On領域*****************************/
            System.Windows.Forms.DataVisualization.Charting.StripLine OnStripLine = new System.Windows.Forms.DataVisualization.Charting.StripLine()
            {
                //帯の開始Y座標
                IntervalOffset = (double)onRangeMax,
                //帯の幅
                StripWidth = (double)offStripWidth,
                //帯の色
                BackColor = Util.MediaColorToDrawingColor((Color)Framework.GetResource("Colors.C_09.Color")),
            };
            /***********************On領域*****************************/


            /***********************Off領域(タブ下側)*****************************/
            System.Windows.Forms.DataVisualization.Charting.StripLine OffStripLine = new System.Windows.Forms.DataVisualization.Charting.StripLine()
            {
                //帯の開始Y座標
                IntervalOffset = (double)offRangeMin,
                //帯の幅
                StripWidth = (double)offStripWidth,
                //帯の色
                BackColor = Util.MediaColorToDrawingColor((Color)Framework.GetResource("Colors.C_09.Color")),
            };
            /***********************Off領域(タブ下側)*****************************/


            /***********************On領域(on領域枠)*****************************/
            System.Windows.Forms.DataVisualization.Charting.StripLine OnStripLine1 = new System.Windows.Forms.DataVisualization.Charting.StripLine()
            {
                //枠線のY座標
                IntervalOffset = (double)onRangeMax,
                //タブ枠の幅を1にする
                BorderWidth = 1,
                //タブ枠の色
                BorderColor = System.Drawing.Color.Black,
            };
            // The two black lines mark the edges of the on range, at 11 and -11 in the example.
            // With no Interval set, each strip line is drawn once.
            System.Windows.Forms.DataVisualization.Charting.StripLine OnStripLine2 = new System.Windows.Forms.DataVisualization.Charting.StripLine()
            {
                //枠線のY座標
                IntervalOffset = (double)onRangeMin,
                //タブ枠の幅を1にする
                BorderWidth = 1,
                //タブ枠の色
                BorderColor = System.Drawing.Color.Black,
            };
            /***********************On領域(on領域枠)*****************************/

            //領域と枠のstripLineを格納する
            uiChart.ChartAreas["Chart1"].AxisY.StripLines.Add(OnStripLine);
            // The bands have the same colour as the chart background, which sets them apart from
            // the scale-area background inside the on range.
            uiChart.ChartAreas["Chart1"].AxisY.StripLines.Add(OffStripLine);
            uiChart.ChartAreas["Chart1"].AxisY.StripLines.Add(OnStripLine1);
            uiChart.ChartAreas["Chart1"].AxisY.StripLines.Add(OnStripLine2);




            // Running X coordinate of the next point. It starts at 0 and grows by mPlotSpan per
            // sample.
            double positionX;

            /***********************プロット追加ここから********************************/


            for (int index = 0; index < Commons.Const.ChannelMax; index++) /*Const.ChannelMax はハード定数*/
            {
                //プロットの系統名の設定
                uiChart.Series.Add(PLOTINFO_LIST[index].Name);
                //プロットはライン
                uiChart.Series[PLOTINFO_LIST[index].Name].ChartType = SeriesChartType.Line;
                //プロットの色
                uiChart.Series[PLOTINFO_LIST[index].Name].Color = Util.MediaColorToDrawingColor((Color)Framework.GetResource(PLOTINFO_LIST[index].ColorResourceName));

                //線の太さ
                int borderWidth = 0;

                //チャンネルが有効な場合
                if (Framework.Instance.SettingsManager.IsChEnabledLocal(index+1))
                {

                    // A width of 0 hides a series. A line is drawn only if its channel is enabled
                    // and checked, and it is drawn thicker when its tab is selected. For example,
                    // channel 3 enabled, checked and selected gives width 3.
                    if (ChannelCheckBoxList[index].IsChecked == true)
                    {                           
                        borderWidth = Const.BORDER_WIDTH_NORMAL;

                        //選択中のチャンネルは太くする
                        if (uiChannelSelectTab.SelectedIndex == index)
                        {
                            borderWidth = Const.BORDER_WIDTH_SELECTED;
                        }
                    }
                }
                //線の太さ
                uiChart.Series[PLOTINFO_LIST[index].Name].BorderWidth = borderWidth;
            }


            //プロット点を入れていく
            positionX = 0;
            // Points are added sample by sample across all channels. The buffers are indexed
            // [channel][sample], so each channel's buffer must hold at least mDataNum samples.
            for (int plot = 0; plot < mDataNum; plot++)
            {
                //チャンネル数分Loop
                //Const.ChannelMax はハード定数
                for (int ch = 0; ch < Commons.Const.ChannelMax; ch++) 
                {
                    // If Monitor or its lock disappears, the method returns at once, leaving a
                    // partly filled chart that is not refreshed and no timing log.
                    if (MonitorManager?.DataLock == null)
                    {
                        return;
                    }
                    // The lock is taken for each single sample, so Monitor can write between
                    // samples while the chart is being filled.
                    lock (MonitorManager.DataLock)
                    {
                        double currentValue = MonitorManager.ValueBuffer[ch][plot];
                        Monitor.OverStatus currentOverStatus = MonitorManager.OverStatusBuffer[ch][plot];
                        // Samples flagged over range are pinned to the edge of the outer band:
                        // upper ones to offRangeMax and lower ones to offRangeMin, for example 13
                        // or -13.
                        if (currentOverStatus == Monitor.OverStatus.Upper)
                        {
                            currentValue = (double)offRangeMax;
                        }
                        else if (currentOverStatus == Monitor.OverStatus.Lower)
                        {
                            currentValue = (double)offRangeMin;
                        }

                        uiChart.Series[PLOTINFO_LIST[ch].Name].Points.AddXY(positionX, currentValue);
                    }
                }

                // For the 10 s range this advances by the XSpanInSec of a 100 ms step for each of
                // the 101 samples, ending at the X maximum.
                positionX = positionX + mPlotSpan; /*plot 横軸間隔：とりうる値は、XAXIS_SETTINGS_ARRAYで決定*/

            }
            /***********************プロット追加ここまで********************************/
            /***********************描画*****************************/
            
            uiChart.Refresh();

            diff = DateTime.Now - start;
            // Compares the redraw time with the timer interval. The message shows mRedrawInterval,
            // which after a range change is the StepRange.
            if (diff.TotalMilliseconds > mRedrawTimer.Interval)
            {
                Framework.Instance.LogManager.DebugLog("UpdatePlot", $"描画速度障害発生：{diff.TotalMilliseconds}/{mRedrawInterval}");
            }

        }


        /// <summary>
        /// Yレンジ更新
        /// </summary>
        /// <param name="ch">チャンネル番号</param>
        private void UpdateYRange(int ch)
        {
            // Keys are 1-based channel numbers. If the dictionary is null the previous range
            // stays.
            if (mSettingsDic != null)
            {
                mAxisYMax = mSettingsDic[ch].Max;
                mAxisYMin = mSettingsDic[ch].Min;
                // This keeps the range positive, so the 5% margin and the grid intervals are not
                // zero or negative. For example, Max = Min = 5 becomes Min = 4.
                if (mAxisYMax <= mAxisYMin)
                {
                    mAxisYMin = mAxisYMax - 1;
                }

            }
        }


        /// <summary>
        /// 画面で維持する情報を画面に反映
        /// </summary>
        /// <param name="settings">画面に設定したいパラメータ</param>
        private void ApplyScreenSettings(SettingsOnScreen settings)
        {
            //時間のチェックボタンを表示に反映

            if (settings.SelectedTime  == XRangeEnum.x10s)
            {
                // Selects the toggle button that matches the saved time range.
                ui10s.IsChecked = true;
            }
            else if (settings.SelectedTime == XRangeEnum.x60s)
            {
                ui60s.IsChecked = true;
            }

            if (settings.SelectedTime == XRangeEnum.x300s)
            {
                ui300s.IsChecked = true;
            }

            if (settings.SelectedTime == XRangeEnum.x600s)
            {
                ui600s.IsChecked = true;
            }


            //選択されているタブの番号をタブ表示に反映
            uiChannelSelectTab.SelectedIndex = settings.SelectedChannelIndex;

            for (int index = 0; index < Commons.Const.ChannelMax; index++)
            {
                //チャンネル番号を算出
                int channel = index + 1;

                // For a disabled channel only the controls are disabled; its IsChecked is left as
                // it was, and FixSelectionState later unchecks it. For an enabled channel the
                // saved checked state is applied.
                if (!Framework.Instance.SettingsManager.IsChEnabledLocal(channel))
                {
                    //無効なチャンネルをチェック可能にしない
                    ChannelCheckBoxList[index].IsEnabled = false;

                    //無効なチャンネルの選択タブを選択不可にする
                    ChannelSelectTabItemContentList[index].TabItemIsEnabled = false;
                }
                else
                {
                    ChannelCheckBoxList[index].IsEnabled = true;

                    //チャンネル選択タブを選択可能にする
                    ChannelSelectTabItemContentList[index].TabItemIsEnabled = true;

                    //チャンネル選択状態をチェック状態に反映
                    if (settings.CheckedList[index] == true)
                    {
                        ChannelCheckBoxList[index].IsChecked = true;
                    }
                    else
                    {
                        ChannelCheckBoxList[index].IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// プロットの再描画要求
        /// </summary>
        /// <param name="sender">serender</param>
        /// <param name="e">イベント</param>
        private void RedrawRequest(object sender, EventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, and chart and WPF controls must be
            // touched on the UI thread, so the work is queued on the dispatcher. Without a current
            // Application nothing is queued.
            _ = System.Windows.Application.Current?.Dispatcher?.InvokeAsync(() =>
            {
                //UIスレッドから実行される
                UpdatePlot();

                //タブの表示を更新
                UpdateChTab();

            });
        }

        /// <summary>
        /// 時間変化スケールのトグルボタン状態変更時の処理
        /// </summary>
        /// <param name="sender">インスタンス</param>
        /// <param name="e">イベント</param>
        private void ToggleButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            var currentToggleButton = (System.Windows.Controls.Primitives.ToggleButton)sender;
            // Falls back to the 10 s settings if the sender name matches none of the four buttons.
            var xAxisSettings = XAXIS_SETTINGS_ARRAY[0];

            // Each branch records the range in the shared screen settings and leaves only the
            // matching button checked, so the four buttons behave as one choice.
            if (currentToggleButton.Name == "ui600s")
            {
                mScreenSettings.SelectedTime = XRangeEnum.x600s;

                ui10s.IsChecked = false;
                ui60s.IsChecked = false;
                ui300s.IsChecked = false;
                ui600s.IsChecked = true;
                xAxisSettings = XAXIS_SETTINGS_ARRAY[3];
            }
            else if (currentToggleButton.Name == "ui300s")
            {
                mScreenSettings.SelectedTime = XRangeEnum.x300s;

                ui10s.IsChecked = false;
                ui60s.IsChecked = false;
                ui300s.IsChecked = true;
                ui600s.IsChecked = false;
                xAxisSettings = XAXIS_SETTINGS_ARRAY[2];
            }
            else if (currentToggleButton.Name == "ui60s")
            {
                mScreenSettings.SelectedTime = XRangeEnum.x60s;

                ui10s.IsChecked = false;
                ui60s.IsChecked = true;
                ui300s.IsChecked = false;
                ui600s.IsChecked = false;
                xAxisSettings = XAXIS_SETTINGS_ARRAY[1];
            }
            else if (currentToggleButton.Name == "ui10s")
            {
                mScreenSettings.SelectedTime = XRangeEnum.x10s;

                ui10s.IsChecked = true;
                ui60s.IsChecked = false;
                ui300s.IsChecked = false;
                ui600s.IsChecked = false;
                xAxisSettings = XAXIS_SETTINGS_ARRAY[0];
            }


            //再描画タイマー停止して
            bool isEnabled = mRedrawTimer.Enabled;
            // The timer is stopped only if it was running, and restarted at the end only in that
            // case, so a hidden screen stays stopped.
            if (isEnabled)
            {
                mRedrawTimer.Stop();
            }

            //再描画タイマー状態更新
            mRedrawTimer.Interval = xAxisSettings.RedrawInterval;

            //monitor処理に状態更新
            MonitorManager?.ChangeMonitoringParam(xAxisSettings.PlotNum, xAxisSettings.StepRange);

            mRedrawInterval = xAxisSettings.StepRange;
            mDataNum = xAxisSettings.PlotNum;

            mAxisXMax = (int)xAxisSettings.XMaxValue;
            mPlotSpan = xAxisSettings.XSpanInSec;

            // Redraws at once with the new X settings instead of waiting for the next tick.
            UpdatePlot();

            //横軸の単位での最大値変更
            uiScaleLabel.Content = String.Format(Const.X_LABEL, mAxisXMax / Const.X_DIV_NUM);

            //再描画タイマー再開
            if (isEnabled)
            {
                mRedrawTimer.Start();
            }
        }

        /// <summary>
        /// プロット毎表示のチェックボックス処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColorCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            //対象のチェックボックスを取得
            var currentCheckBox = (CheckBox)sender;

            // The index of the sender in the checkbox list is also the channel index used for the
            // series and the saved state.
            var target = ChannelCheckBoxList.FindIndex(a => a == currentCheckBox);

            int borderWidth = Const.BORDER_WIDTH_NORMAL;
            // The selected tab's channel gets the thicker line, the same rule UpdatePlot applies
            // when it rebuilds the chart.
            if (target == uiChannelSelectTab.SelectedIndex)
            {
                //現在表示しているチャンネルと同じならばborderWidthを太くする
                borderWidth = Const.BORDER_WIDTH_SELECTED;
            }
            uiChart.Series[PLOTINFO_LIST[target].Name].BorderWidth = borderWidth;

            //画面の設定に保有 
            mScreenSettings.CheckedList[target] = true;
        }

        /// <summary>
        /// プロット毎表示のチェックボックス処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColorCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            var currentCheckBox = (CheckBox)sender;
            // At this point the sender is already unchecked, so the count below covers only the
            // checkboxes still checked.
            var target = ChannelCheckBoxList.FindIndex(a => a == currentCheckBox);

            //チェック済みのCHをカウントしてる
            int counter = 0;
            foreach (CheckBox check in ChannelCheckBoxList)
            {
                bool isChecked = check.IsChecked == true;
                if (isChecked)
                {
                    counter++;
                }
            }

            //全チェックをはずされたという判定なので、この動作を認めない
            if (counter == 0)
            {
                //chが0のときは、チェック状態を保つ
                e.Handled = true;
                // Unchecking the last checked channel is undone by checking it again, and the
                // saved state is left unchanged, so at least one line always stays selected.
                currentCheckBox.IsChecked = true;
                return;
            }
            else
            {
                // The saved state is updated only when at least one other channel is still
                // checked.
                mScreenSettings.CheckedList[target] = false;
            }


        }

        /// <summary>
        /// 選択タブが変更された
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChannelSelectTab_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            //送ってきた側のコンポーネントを一時的に扱うためのインスタンスを作って
            var targetTabControl = (System.Windows.Controls.TabControl)sender;

            //選択されているタブの番号を受け取ったインスタンスから抽出し、記録
            mScreenSettings.SelectedChannelIndex = targetTabControl.SelectedIndex;

            //グラフのレンジを更新
            int ch = targetTabControl.SelectedIndex + 1;
            // Only the Y range is updated here. The next UpdatePlot redraws the axes and line
            // widths for the new tab.
            UpdateYRange(ch);
        }

        /// <summary>
        /// Yレンジの値に対する表示用の書式設定
        /// </summary>
        /// <returns></returns>
        private string GetFormatString()
        {
            // Uses a plain "{0}" format when no tab is selected (index -1) or when the channel has
            // no decimal places.
            if ( uiChannelSelectTab.SelectedIndex < 0)
            {
                return "{0}";
            }

            var sdp = ChannelSelectTabItemContentList[uiChannelSelectTab.SelectedIndex].MonitorSDP;
            if (sdp == 0)
            {
                return "{0}";
            }

            //"{0.0}"など生成
            string format = "{0.";
            // Adds one zero per decimal place. For example, an SDP of 2 gives "{0.00}".
            for (int index = 0; index < sdp; index++)
            {
                format += "0";
            }
            format += "}";

            return format;
        }

    }
}
