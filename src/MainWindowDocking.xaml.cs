using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;

namespace ZenlaRia
{
    /// <summary>
    /// The docking area: the left panels (layout tree, mechanism library, scene-file tree) with
    /// the command panel host over them, the 3-D view and the scene file text in the middle, and
    /// the assembly tree or the CAM panel on the right.
    /// </summary>
    public partial class MainWindowDocking : UserControl
    {
        public static MainWindowDocking Instance { get; private set; }
        public static OCCViewer Viewer { get; private set; }

        Dictionary<string, PanelAndData> m_panel_map = new Dictionary<string, PanelAndData>();
        AssembleTree m_assemble_tree = null;
        CAMFormView m_cam_form = null;
        SimulatorPanel m_simulator = null;
        /// <summary>
        /// The open command panel, null when none is open.
        /// </summary>
        IBaseForm m_command_panel = null;
        /// <summary>
        /// True while the right panel runs a command of its own (an editor of the assembly tree).
        /// </summary>
        bool m_right_command = false;

        public MainWindowDocking()
        {
            Instance = this;
            InitializeComponent();

            Viewer = new OCCViewer();
            view_host.Child = Viewer;

            m_assemble_tree = new AssembleTree();
            m_cam_form = new CAMFormView();
            right_panel.Content = m_cam_form;

            layout_tab.Content = new ContextEntityManager();
            TContextManager context_manager = new TContextManager();
            context_manager.InitialText();
            context_tab.Content = context_manager;
            Grid text_grid = new Grid();
            text_grid.Children.Add(context_manager.m_RichText);
            context_text_tab.Content = text_grid;
            // Models exported from the assembly tree go into the scene file.
            m_assemble_tree.m_layout_export_form.AddContextAction = context_manager.AddContextContent;

            m_simulator = new SimulatorPanel();
            simulator_popup.Child = m_simulator;

            new LeftFormManager().SetMap(m_panel_map);
            mechanism_tab.Content = LeftFormManager.Instance.GetLeftForm("MechanismLib");
        }

        public AssembleTree GetAssembleTree()
        {
            return m_assemble_tree;
        }

        public void updateLeftForm(string name)
        {
            if (name == "layout")
            {
                left_tabs.SelectedItem = layout_tab;
            }
            else if (name == "MechanismLib")
            {
                left_tabs.SelectedItem = mechanism_tab;
            }
        }

        /// <summary>
        /// Shows the assembly tree ("Config", "assemble") or the CAM panel ("CAM"); false, and no
        /// switch, while a command runs or for another name.
        /// </summary>
        public bool updateRightForm(string name)
        {
            if (IsBussy()) return false;
            if (name == "Config" || name == "assemble")
            {
                right_panel.Content = m_assemble_tree;
                return true;
            }
            if (name == "CAM")
            {
                right_panel.Content = m_cam_form;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the command panel registered under the name over the left panels, starts it with
        /// the data and returns it; null for a name with no command panel.
        /// </summary>
        public object OpenCommandPanel(string name, JObject data = null)
        {
            if (!m_panel_map.TryGetValue(name, out PanelAndData entry) || !(entry.panael is IBaseForm form))
            {
                return null;
            }
            if (m_command_panel != null && m_command_panel != form)
            {
                m_command_panel.UpdateParam("Cancel");
                CloseCommandPanel();
            }
            command_box.Header = entry.HeaderName;
            command_box.Content = entry.panael;
            btn_ok.IsEnabled = true;
            left_tabs.Visibility = Visibility.Collapsed;
            command_host.Visibility = Visibility.Visible;
            m_command_panel = form;
            form.InitializeParam(data);
            form.UpdateParam("CheckState");
            return entry.panael;
        }

        void CloseCommandPanel()
        {
            command_box.Content = null;
            command_host.Visibility = Visibility.Collapsed;
            left_tabs.Visibility = Visibility.Visible;
            m_command_panel = null;
        }

        /// <summary>
        /// Ends the open command panel with Cancel; the panel stays open when it refuses.
        /// </summary>
        public void CancelCommandPanel()
        {
            if (m_command_panel != null && m_command_panel.UpdateParam("Cancel"))
            {
                CloseCommandPanel();
            }
        }

        private void CommandOkClick(object sender, RoutedEventArgs e)
        {
            if (m_command_panel != null && m_command_panel.UpdateParam("Commit"))
            {
                CloseCommandPanel();
            }
        }

        private void CommandCancelClick(object sender, RoutedEventArgs e)
        {
            CancelCommandPanel();
        }

        public void CheckBtnOKEnable(bool enable)
        {
            btn_ok.IsEnabled = enable;
        }

        public void OtherCmdUIMouseReleaseEvent(ButtonData data)
        {
            m_command_panel?.MouseRelease(data);
        }

        /// <summary>
        /// Passes the main window's timer on to the open parameter panel.
        /// </summary>
        public void TimmerUpdate()
        {
            (m_command_panel as BaseParaSettingForm)?.TimmerUpdate();
        }

        public bool IsBussy()
        {
            return m_command_panel != null || m_right_command;
        }

        public void SetCommandStateRight(bool state)
        {
            m_right_command = state;
        }

        /// <summary>
        /// The command panel's OK and Cancel give way to the ribbon's state bar while it is shown.
        /// </summary>
        public void DisableLeftStateBar(bool disable)
        {
            cmd_buttons.IsEnabled = !disable;
        }

        /// <summary>
        /// Called when the ribbon's state ends: the panels take the engine's state again.
        /// </summary>
        public void InitialAllState()
        {
            cmd_buttons.IsEnabled = true;
            m_command_panel?.InitialAllState();
            (right_panel.Content as IBaseForm)?.InitialAllState();
        }

        public void DeleteEntity()
        {
            if (m_command_panel != null) return;
            m_assemble_tree.DeleteNodes();
        }

        public void PopupSimulatorPanel()
        {
            ((IBaseForm)m_simulator).InitializeParam(null);
            simulator_popup.IsOpen = true;
        }

        public void PopupSimulatorPanelClose()
        {
            if (!simulator_popup.IsOpen) return;
            m_simulator.Stop();
            simulator_popup.IsOpen = false;
        }
    }
}
