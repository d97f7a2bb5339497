/*
 * Hosts a robot command-script editor for one system identified by a hash id. It pairs an
 * AvalonEdit code editor using a custom highlighting definition with a list holding a single
 * interrupt entry, whose parameters are edited in a separate settings panel. UpdateCmds loads the
 * stored script and interrupt parameters through Proxyer. Editing the text tints the simulate
 * button and disables InterruptForm until a simulation finishes. ButtonSimuClick keeps only the
 * command lines, checks each against InterruptForm.s_cmd_presuffix, and sends them with the full
 * text on a background action, while ApplyParaToBack pushes the interrupt settings back.
 * EditorLoaded must be called to hook the text handlers, and m_error_tip_action must be assigned
 * first, since it is invoked without a null check.
 */
#pragma warning disable CS8618, CS0414, CS8602, CS8601, CS8625, CS8618, CS8625, CS8603, CA1416
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using static ZenlaRia.InterruptForm;

namespace ZenlaRia
{
    /// <summary>
    /// 系统指令编辑器
    /// </summary>
    public partial class SystemCmdEditor : UserControl
    {
        /// <summary>
        /// Bindable entry for list_programs; each setter raises PropertyChanged only when the new
        /// value differs from the stored one.
        /// </summary>
        public class CmdItem
        {
            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            private string m_name;
            public string Name
            {
                get { return m_name; }
                set
                {
                    if (m_name != value)
                    {
                        m_name = value;
                        OnPropertyChanged("Name");
                    }
                }
            }

            private bool m_need_work = false;
            public bool NeedWork
            {
                get { return m_need_work; }
                set
                {
                    if (m_need_work != value)
                    {
                        m_need_work = value;
                        OnPropertyChanged("NeedWork");
                    }
                }
            }
        }

        /// <summary>
        /// Opened by RightMenuEvent; its single item switches to the settings panel.
        /// </summary>
        ContextMenu view_list_menu = new ContextMenu();

        /// <summary>
        /// Sent as SystemId in every request this control makes to Proxyer.
        /// </summary>
        public ulong m_sys_hashid = 0;

        /// <summary>
        /// Shows status and error text; it is called without a null check on text changes and
        /// during validation, so it must be set before either happens.
        /// </summary>
        public Action<string> m_error_tip_action = null;

        public SystemCmdEditor(ulong sys_hashid)
        {
            // InitializeComponent must run first so that CodeEditor, list_programs and the other
            // named controls exist before SetupEditor and the ItemsSource assignment use them.
            InitializeComponent();

            SetupEditor();

            m_sys_hashid = sys_hashid;
            CreateRightMenu();
            // GetListItem casts ItemsSource back to this exact type, so replacing it with another
            // collection type makes GetListItem return null.
            list_programs.ItemsSource = new ObservableCollection<CmdItem>();
        }

        /// <summary>
        /// Reads the XSHD definition from the embedded resource, registers it under the ".fre"
        /// extension, then fetches it back by that extension to apply it to CodeEditor.
        /// </summary>
        void SetupEditor()
        {
            using Stream s = typeof(MainWindow).Assembly.GetManifestResourceStream("ZenlaRia.EmbeddedRes.gcode.xshd");
            using XmlReader reader = new XmlTextReader(s);
            var customHighlighting = HighlightingLoader.Load(reader, HighlightingManager.Instance);
            HighlightingManager.Instance.RegisterHighlighting("Custom Highlighting", new string[] { ".fre" }, customHighlighting);
            CodeEditor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinitionByExtension(".fre");
        }
        void CreateRightMenu()
        {
            MenuItem item = new MenuItem { Header = "设置参数" };
            item.Click += new RoutedEventHandler(EditInteruptionPara);
            view_list_menu.Items.Add(item);
        }
        /// <summary>
        /// Swaps to the settings panel; BtnQuitEditForm swaps back and pushes the parameters.
        /// </summary>
        void EditInteruptionPara(object sender, RoutedEventArgs e)
        {
            edit_view.Visibility = Visibility.Hidden;
            setting_view.Visibility = Visibility.Visible;
        }
        ObservableCollection<CmdItem> GetListItem()
        {
            return list_programs.ItemsSource as ObservableCollection<CmdItem>;
        }
        public void EditorLoaded()
        {
            // Each call adds the handlers again, so the handlers run once per call made.
            CodeEditor.TextChanged += RichText_TextChanged;
            CodeEditor.KeyDown += RichText_KeyDown;
        }
        private void RichText_TextChanged(object sender, EventArgs e)
        {
            if (CodeEditor == null) return;
            // A semi-transparent red tint marks text that has not been simulated yet; only
            // SetEnbleState(true) resets it to transparent.
            simu_btn_back.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#72B21111"));
            InterruptForm.Instance.SetEnbled(false);
            m_error_tip_action(string.Format("程序界面会在点击模拟编译运行程序后恢复"));
        }
        /// <summary>
        /// The template is written first so that it stays in the editor when the reply has no
        /// EntireCmds. Each AddCmdToUI fires TextChanged, which tints the button and disables
        /// InterruptForm, and the final SetEnbleState(true) undoes that. A null reply leaves the
        /// list empty, which makes ApplyParaToBack do nothing.
        /// </summary>
        public void UpdateCmds()
        {
            GetListItem().Clear();
            JObject param = new();
            param["SystemId"] = m_sys_hashid;
            InitialCmd();
            var result = Proxyer.Instance.GetCmdParam("GetSysCmds", param.ToString());
            if (result != null)
            {
                if (result["EntireCmds"] != null)
                {
                    ClearCmd();
                    for (int i=0;i< result["EntireCmds"].Count();i++)
                    {
                        AddCmdToUI((result["EntireCmds"][i]).ToString());
                    }
                }

                var Para = result["ParaData"];
                CmdItem item = new CmdItem();
                if (Para != null && Para.HasValues)
                {
                    // These explicit casts throw if ParaData lacks a key or holds a value of
                    // another type.
                    interrupt_comboBox.SelectedIndex = (int)Para["Method"];
                    para_setting_box.Value= (int)Para["ParaValue"];
                    only_work_check.IsChecked= (bool)Para["OnlyWork"];
                    item.NeedWork = (bool)Para["NeedInterrupt"];
                }
                // The list always gets exactly one entry when a reply arrives; without ParaData
                // values its NeedWork stays false.
                item.Name = "中断指令集";
                GetListItem().Add(item);
            }
            edit_view.Visibility = Visibility.Visible;
            setting_view.Visibility = Visibility.Hidden;
            SetEnbleState(true);
        }
        void RichText_KeyDown(object sender, KeyEventArgs e)
        {
        }
        /// <summary>
        /// True means idle: the simulate toggle is unchecked and everything is enabled. False means
        /// running: the toggle is checked and it, cmd_panel and InterruptForm are disabled. The
        /// tint is cleared only on true.
        /// </summary>
        void SetEnbleState(bool flag)
        {
            if (flag)
            {
                simu_btn_back.Background = Brushes.Transparent;
            }

            simu_btn.IsChecked=!flag;
            simu_btn.IsEnabled = flag;
            cmd_panel.IsEnabled = flag;
            InterruptForm.Instance.SetEnbled(flag);
        }
        /// <summary>
        /// Both template lines start with "//", so ExtractLinesFromRichTextBox skips them and they
        /// never reach the simulator.
        /// </summary>
        void InitialCmd()
        {
            ClearCmd();
            AddCmdToUI("//MoveJ(0,0,0,0,0,0);//机器人6个关节值");
            AddCmdToUI("//Delay(0.5); //延时0.5s");
        }
        void ClearCmd()
        {
            CodeEditor.Clear();
        }
        void AddCmdToUI(string cmd_line)
        {
            // Each call sets the whole Text, so every appended line raises TextChanged once.
            CodeEditor.Text += cmd_line + "\r\n";
        }

        /// <summary>
        /// Counts only the top-level Paragraph blocks of a RichTextBox, so lists, tables and other
        /// block types add nothing.
        /// </summary>
        int GetLineCount(RichTextBox richTextBox)
        {
            int lineCount = 0;

            // 遍历RichTextBox的Document对象的所有Block
            foreach (Block block in richTextBox.Document.Blocks)
            {
                // 检查Block是否为Paragraph，因为文本行是在段落中定义的
                if (block is Paragraph)
                {
                    lineCount++;
                }
            }

            return lineCount;
        }
        /// <summary>
        /// Keeps comments and drops only blank lines; the result becomes EntireCmds so that
        /// UpdateCmds can restore the script as written.
        /// </summary>
        Collection<string> ExtractAllLinesFromRichTextBox()
        {
            var cmdLines = new Collection<string>();
            var document = CodeEditor.Document;
            for (int i = 1; i <= document.LineCount; i++)
            {
                DocumentLine lineSegment = document.GetLineByNumber(i);
                string lineText = document.GetText(lineSegment);
                if (string.IsNullOrEmpty(lineText.Trim()))
                {
                    continue;
                }

                cmdLines.Add(lineText);
            }
            return cmdLines;
        }
        /// <summary>
        /// Builds the executable lines. It skips blank lines and whole-line comments, then keeps
        /// the text before the first "//". For example, "MoveJ(1,2,3,4,5,6); //x" yields
        /// "MoveJ(1,2,3,4,5,6); ". The kept text is not trimmed before CheckCmd, so an indented
        /// command fails the prefix check.
        /// </summary>
        Collection<string> ExtractLinesFromRichTextBox()
        {
            var cmdLines = new Collection<string>();
            var document = CodeEditor.Document;
            for (int i = 1; i <= document.LineCount; i++)
            {
                DocumentLine lineSegment = document.GetLineByNumber(i);
                string lineText = document.GetText(lineSegment);
                if (string.IsNullOrEmpty(lineText.Trim()))
                {
                    continue;
                }
                if (lineText.TrimStart().StartsWith("//"))
                { 
                    continue;
                }

                string[] splitArray = lineText.Split(new string[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
                if (splitArray.Count() == 0)
                {
                    cmdLines.Add(lineText);
                    continue;
                }
                if (!CheckCmd(splitArray[0]))
                {
                    // i is the editor's 1-based line number, counting blank and comment lines, so
                    // the message points at the visible line. The null return aborts the
                    // simulation.
                    m_error_tip_action(string.Format("请检查第 {0} 行指令格式", i));
                    return null;
                }
                cmdLines.Add(splitArray[0]);
            }
            // Clears any earlier error tip once every line passes.
            m_error_tip_action(string.Format(""));
            return cmdLines;
        }
        /// <summary>
        /// Tests the command against each prefix in s_cmd_presuffix in order and returns on the
        /// first match; an empty prefix list rejects every command.
        /// </summary>
        bool CheckCmd(string cmd)
        {
            for (int i = 0; i < InterruptForm.s_cmd_presuffix.Count; i++)
            {
                if (cmd.StartsWith(InterruptForm.s_cmd_presuffix[i].ToString()))
                {
                    return true;
                }
            }
            return false;
        }
        JArray SyncCmdText()
        {
            var text = ExtractAllLinesFromRichTextBox();
            if (text == null) return null;
            JArray cmds = new JArray();
            for (int i = 0; i < text.Count; i++)
            {
                cmds.Add(text[i]);
            }
            return cmds;
        }
        /// <summary>
        /// Validation runs before SyncCmdText, so a bad line returns null with its tip already
        /// shown. On success the request carries the validated lines as Cmds and the full text as
        /// EntireCmds.
        /// </summary>
        JObject CmdTextRecognition()
        {
            JObject param = new();
            param["SystemId"] = m_sys_hashid;
            var text = ExtractLinesFromRichTextBox();
            if (text == null) return null;
            JArray cmds = new JArray();
            for (int i = 0; i < text.Count; i++)
            {
                cmds.Add(text[i]);
            }
            param["Cmds"] = cmds;
            param["EntireCmds"] = SyncCmdText();
            return param;
        }
        /// <summary>
        /// The CAM view is flagged for refresh and the path state committed before the text is
        /// read. A failed check re-enables the controls at once; otherwise they stay disabled until
        /// the background SimuCmds call's completion callback runs.
        /// </summary>
        private void ButtonSimuClick(object sender, RoutedEventArgs e)
        {
            CAMFormView.Instance.SetNeedUpdateCamUi(true);
            PathCmd.StateCommit();

            var cmds = CmdTextRecognition();
            if (cmds == null)
            {
                SetEnbleState(true);
                return;
            }

            SetEnbleState(false);
            Proxyer.Instance.BeginCmd(CommandType.kCAMCmd);
            MainWindow.Instance.ThreadActionNoProgress(() => Proxyer.Instance.SetCmdParam("SimuCmds",cmds.ToString()),
            () =>
            {
                SetEnbleState(true);
            }, false);
        }
        /// <summary>
        /// Returns the backend reply to GetRobotTcp, or whatever SetAndGetCmdParam yields when
        /// there is none.
        /// </summary>
        JObject GetCurrentTcp()
        {
            JObject param = new();
            param["SystemId"] = m_sys_hashid;
            Proxyer.Instance.BeginCmd(CommandType.kCAMCmd);
            return Proxyer.Instance.SetAndGetCmdParam("GetRobotTcp", param.ToString());
        }
        /// <summary>
        /// Rounds each joint value to s_rot_precision and appends ", " after indices 0 to 4. A
        /// six-joint array therefore gives "a, b, c, d, e, f" inside MoveJ(...).
        /// </summary>
        private void ButtonAddMoveJClick(object sender, RoutedEventArgs e)
        {
            var tcp = GetCurrentTcp();
            if (tcp != null)
            {
                String cmd = $"";
                for (int i = 0; i < ((JArray)tcp["Joint"]).Count; i++)
                {
                    int precision = Utility.s_rot_precision;
                    cmd += Convert.ToString(Math.Round((double)tcp["Joint"][i], precision));
                    if (i < 5)
                    {
                        cmd += ", ";
                        continue;
                    }
                }
                AddCmdToUI(string.Format("MoveJ({0});",cmd));
            }
        }
        /// <summary>
        /// The first three Tcp values (i &lt; 3) use s_pos_precision and the rest use
        /// s_rot_precision. For example, if s_pos_precision were 2, a position of 100.456 would be
        /// written as 100.46.
        /// </summary>
        private void ButtonAddMoveLClick(object sender, RoutedEventArgs e)
        {
            Proxyer.Instance.BeginCmd(CommandType.kCAMCmd);
            JObject param = new();
            param["SystemId"] = m_sys_hashid;
            JObject result = Proxyer.Instance.GetCmdParam("RobotTCP", param.ToString());
            if (result != null)
            {
                String cmd = $"";

                for (int i = 0; i < ((JArray)result["Tcp"]).Count; i++)
                {
                    int precision = Utility.s_pos_precision;
                    if (i >= 3)
                    {
                        precision = Utility.s_rot_precision;
                    }
                            cmd += Convert.ToString(Math.Round((double)result["Tcp"][i], precision));
                    if (i < 5)
                    {
                        cmd += ", ";
                        continue;
                    }
                }
                AddCmdToUI(string.Format("MoveL({0});",cmd));
            }
        }
        /// <summary>
        /// Sends the stop request with an empty payload and leaves the enable state alone; the
        /// controls come back through the completion callback set in ButtonSimuClick.
        /// </summary>
        private void BtnStopClick(object sender, RoutedEventArgs e)
        {
            Proxyer.Instance.SetCmdParam("SimuCmdsStop", "");
        }
        /// <summary>
        /// Right clicks are ignored while the settings panel is shown, and the menu opens only when
        /// an item is selected.
        /// </summary>
        private void RightMenuEvent(object sender, MouseButtonEventArgs e)
        {
            if(setting_view.Visibility == Visibility.Visible)
            {
                return;
            }
            if (e.ChangedButton == MouseButton.Right && list_programs.SelectedItem != null)
            {
                view_list_menu.IsOpen = true;
            }
        }
        void BtnQuitEditForm(object sender, RoutedEventArgs e)
        {
            edit_view.Visibility = Visibility.Visible;
            setting_view.Visibility = Visibility.Hidden;
            ApplyParaToBack();
        }
        /// <summary>
        /// Assumes the item's content is a StackPanel whose first child is a CheckBox; any other
        /// layout throws.
        /// </summary>
        CheckBox ListItemToCheckBox(ListViewItem item)
        {
            return ((item.Content as StackPanel).Children[0] as CheckBox);
        }
        /// <summary>
        /// Does nothing when the list is empty. NeedInterrupt is taken from the first entry, which
        /// is the single one UpdateCmds adds.
        /// </summary>
        public void ApplyParaToBack()
        {
            if (GetListItem().Count == 0)
            {
                return;
            }
            JObject param = new();
            param["SystemId"] = m_sys_hashid;
            param["Method"] = interrupt_comboBox.SelectedIndex;
            param["ParaValue"] = (int)para_setting_box.Value;
            param["OnlyWork"] = (bool)only_work_check.IsChecked;
            param["NeedInterrupt"] = GetListItem()[0].NeedWork;
            Proxyer.Instance.SetCmdParam("RobotInterruptCmd", param.ToString());
        }
        /// <summary>
        /// Sets the unit by index: 0 gives seconds, 1 gives millimetres, 2 gives none, and any
        /// other index keeps the current unit. It returns early while para_setting_box is not yet
        /// assigned.
        /// </summary>
        void ComboxSelectChangedEvent(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combox = sender as ComboBox;
            if (combox == null || this.para_setting_box == null) return;

            if (combox.SelectedIndex == 0)
            {
                this.para_setting_box.Unit = "s";
                return;
            }
            if (combox.SelectedIndex == 1)
            {
                this.para_setting_box.Unit = "mm";
                return;
            }
            if (combox.SelectedIndex == 2)
            {
                this.para_setting_box.Unit = "";
                return;
            }
        }
        /// <summary>
        /// Logs whether the interrupt program was switched on or off, then sends every interrupt
        /// parameter again, not just this flag.
        /// </summary>
        void ItemParaSetting(object sender,RoutedEventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if(box.IsChecked.Value)
            {
                LogListViewer.Instance.AddLogToBackServerAndTraceMessageBox(string.Format("当前系统已开启当前中断程序"), "");
            }
            else
            {
                LogListViewer.Instance.AddLogToBackServerAndTraceMessageBox(string.Format("当前系统已关闭当前中断程序"), "");
            }
            ApplyParaToBack();
        }
    }
}
