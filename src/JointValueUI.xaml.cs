/*
 * Represents one jog row: a joint row filled from link JSON by UpdateDataLimite, or a base or tool
 * axis row set up by SetLinnerMode. Values flow through SetValues into the slider and, when m_axes
 * is set, into the shared Link. Short clicks step the value by 10 within the error limits. A long
 * press sends the StartMoved, repeated UninterruptedMoved and EndMoved commands through Proxyer,
 * and has the owning form disable every row's buttons until the press ends.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using static tainicom.TreeViewEx.Node_Assemble;

namespace ZenlaRia
{
    /// <summary>
    /// JointValueUI.xaml 的交互逻辑
    /// </summary>
    public partial class JointValueUI : UserControl
    {
        ValueData Data { get; set; }
        public Link m_axes = null;
        public JointValueUI()
        {
            InitializeComponent();
            this.Data = new ValueData();
            this.DataContext = Data;
        }
        public void SetLinnerMode(int mode, int axis_type)
        {
            // Axis rows are jog-only: the width is fixed and the slider and numeric input are
            // hidden. Mode 1 gives B labels and other modes give T labels, so mode 2 with axis 4
            // reads TRY.
            this.max_width.Width = 110;
            this.Data.MaxSlideWidth = 0;
            this.Data.move_mode = mode;
            this.Data.axis_type = axis_type;
            this.Data.MaxWidth = 0;
            switch (axis_type)
            {
                case 0:
                    Data.labelName = mode == 1 ? "BX" : "TX";
                    break;
                case 1:
                    Data.labelName = mode == 1 ? "BY" : "TY";
                    break;
                case 2:
                    Data.labelName = mode == 1 ? "BZ" : "TZ";
                    break;
                case 3:
                    Data.labelName = mode == 1 ? "BRX" : "TRX";

                    break;
                case 4:
                    Data.labelName = mode == 1 ? "BRY" : "TRY";

                    break;
                case 5:
                    Data.labelName = mode == 1 ? "BRZ" : "TRZ";
                    break;

                default:
                    break;
            }
            this._doubleUpDown.Visibility = Visibility.Collapsed;
            this.DefinitionSlider.Visibility = Visibility.Collapsed;


        }
        public void SetEnable(bool enable)
        {
            // Only the step buttons are toggled; the row's other controls keep their state.
            this.up_btn.IsEnabled = enable;
            this.down_btn.IsEnabled = enable;
        }
        /// <summary>
        /// Rounds to three decimals to match the F3 display, for example 12.34567 becomes 12.346;
        /// the axis value is written only for rows that have an axis (not the base or tool rows).
        /// </summary>
        public void SetValues(double d)
        {
            d = Math.Round(d, 3);
            DefinitionSlider.Value = d;
            if (m_axes != null) m_axes.current_value = d;
        }
        private void DownButton_Click(object sender, RoutedEventArgs e)
        {

            {
                // Steps down by 10 and clamps at min_error; with the slider at 5 and min_error 0,
                // the value becomes 0.
                var value = this.DefinitionSlider.Value - 10;
                if (value < this.Data.min_error)
                {
                    value = this.Data.min_error;
                }
                SetValues(value);

            }
        }
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            {
                // Steps up by 10 and clamps at max_error; with the slider at 95 and max_error 100,
                // the value becomes 100.
                var value = this.DefinitionSlider.Value + 10;
                if (value > this.Data.max_error)
                {
                    value = this.Data.max_error;
                }
                SetValues(value);

            }

        }
        public void SetID(string id)
        {
            Data.root_ID = id;
        }
        public void UpdateDataLimite(JObject json)
        {

            if (json == null)
            {
                return;
            }
            // The label was written into the link JSON by AddListARMForm before this call.
            Data.labelName = json["label"].ToString();


            Data.max = (double)json["upper"];
            Data.min = (double)json["lower"];
            // The limits go to both the data and the slider before the value is set, so the value
            // is applied against the new range.
            this.DefinitionSlider.Maximum = (double)json["upper"];
            this.DefinitionSlider.Minimum = (double)json["lower"];

            Data.root_ID = json["ID"].ToString();
            Data.link_hash = (ulong)json["link_hash"];
            this.SetValues((double)json["value"]);
        }
        private void JointsChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.Data == null || !_doubleUpDown.Value.HasValue)
            {
                return;
            }
            var curVale = _doubleUpDown.Value.Value;
            // The bounds are inclusive; only values strictly outside min_error..max_error raise
            // the warning.
            if (curVale > this.Data.max_error || curVale < this.Data.min_error)
            {
                Data.IsWarning = true;
            }
            else
            {
                Data.IsWarning = false;

            }
        }
        private void LongPressedButton_LongStartPress(object sender, RoutedEventArgs e)
        {
            // Every row's buttons are disabled, and then the pressed one is re-enabled so it keeps
            // receiving the press.
            CAMFormView.Instance.SetEnableOtherButton(false);

            LongPressedButton longPressedButton = sender as LongPressedButton;
            if (longPressedButton == null) return;
            longPressedButton.IsEnabled = true;

            JObject param = new JObject();

            param["ID"] = Data.root_ID;
            param["link_hash"] = Data.link_hash;

            param["move_mode"] = Data.move_mode;

            param["axis_type"] = Data.axis_type;

            // True for the up button and false for the down button.
            param["AddOrSub"] = longPressedButton == this.up_btn;
            // The command is opened before its StartMoved parameter is set.
            Proxyer.Instance.BeginCmd(CommandType.kCAMCmd);

            Proxyer.Instance.SetCmdParam("StartMoved", param.ToString());
        }

        private void LongPressedButton_LongEndPress(object sender, RoutedEventArgs e)
        {
            // The first delegate sends EndMoved; the second re-enables the buttons that were
            // disabled when the press began.
            MainWindow.GetInstance().ThreadActionNoProgress(delegate
            {

                Proxyer.Instance.SetCmdParam("EndMoved", "");

            },
            delegate
            {
                CAMFormView.Instance.SetEnableOtherButton(true);
            },
            false);
        }

        private void LongPressedButton_LongPress(object sender, RoutedEventArgs e)
        {
            // Each call opens the command again before sending UninterruptedMoved.
            Proxyer.Instance.BeginCmd(CommandType.kCAMCmd);

            Proxyer.Instance.SetCmdParam("UninterruptedMoved", "");


        }
    }
}
