/*
 * A settings window that mirrors a configuration object held by a backend reached through
 * Proxyer.Instance. LoadParameter fetches the "GetConfig" JSON and fills every control, while
 * ToBackService reads every control back into a new JObject and sends it as "SetConfig". Joint
 * angles travel in radians and are shown in degrees. Closing the window sends the settings with
 * Quit set to true and hides it, so later OpenForm calls reuse the same instance. The m_loading
 * flag stops the two combo-box selection handlers from sending while controls are being filled.
 */
using ZenlaRia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZenlaRia
{
    public partial class ParameterForm : Window
    {
        // Set while LoadParameter fills the controls, so the selection handlers send nothing.
        bool m_loading = false;

        // 构造函数
        public ParameterForm()
        {
            // 加载参数设置窗体资源
            InitializeComponent();

            // 设置窗体属性
            this.ShowInTaskbar = false;
            this.Topmost = true;

            this.Width = 600.0;
            this.Height = 410.0;

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.ResizeMode = ResizeMode.NoResize;

            // 绑定几个事件
            Closing += ParameterForm_Closing;
            // LoadParameter runs before the SelectionChanged handlers are attached below, so
            // filling the combo boxes here cannot cause a send even without m_loading.
            LoadParameter();
            Title = "全局参数设置";
            // Both combo boxes push the whole settings object to the backend on every selection
            // change, except changes made by LoadParameter.
            face_display_mode.SelectionChanged += FaceDisplayModeSelectionChanged;
            // anti_aliasing shares the display-mode handler, so a change in either combo box sends
            // the complete settings object, not just that one field.
            anti_aliasing.SelectionChanged += FaceDisplayModeSelectionChanged;
        }

        // 打开窗体的函数（区别于构造函数）
        public void OpenForm()
        {
            // The window is hidden rather than destroyed between uses, so the controls are
            // reloaded here each time it opens in case backend values changed meanwhile.
            LoadParameter();
            // With Owner set before ShowDialog, the modal window is tied to the main window and
            // blocks it until hidden.
            this.Owner = MainWindow.Instance;
            Name = nameof(ParameterForm);
            ShowDialog();
        }

        // 面片显示模式改变事件
        private void FaceDisplayModeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes made by LoadParameter itself would otherwise echo the values just
            // loaded straight back to the backend.
            if (m_loading) return;
            ToBackService();
        }

        // 窗体关闭事件，无论是通过关闭按钮还是确定按钮
        private void ParameterForm_Closing(object sender, CancelEventArgs e)
        {
            // Once the application is shutting down, the close goes ahead without sending anything
            // to the backend.
            if (MainWindow.s_shut_downed)
            {
                // 如果是彻底关闭软件的情况下，点击关闭事件就正常了
            }
            else
            {
                // Cancelling keeps this instance alive; CloseForm then sends the settings and
                // hides the window so OpenForm can show it again.
                e.Cancel = true;// 强制不能关闭
                                // 关闭软件就是将窗体隐藏，而不是真正意义上的关闭
                CloseForm();
            }
        }

        // 加载来自底层对于机器人控制软件和后台对应设置值
        public void LoadParameter()
        {
            // A null result leaves every control with its previous values and m_loading unchanged.
            var config_data = Proxyer.Instance.GetAppData("GetConfig");
            if (config_data == null)
            {
                return;
            }
            // m_loading is cleared only after the last field below is read, so every selection
            // change caused by this fill is ignored by the combo-box handler.
            m_loading = true;

            #region 机器人基本参数

            // robot_best_joint must hold at least six numbers in radians; each is multiplied by
            // Utility.s_rad_to_deg for display, and ToBackService multiplies by
            // Utility.s_deg_to_rad when writing back.
            robot_best_pos_1.Value = (double)config_data["robot_best_joint"][0] * Utility.s_rad_to_deg;
            robot_best_pos_2.Value = (double)config_data["robot_best_joint"][1] * Utility.s_rad_to_deg;
            robot_best_pos_3.Value = (double)config_data["robot_best_joint"][2] * Utility.s_rad_to_deg;
            robot_best_pos_4.Value = (double)config_data["robot_best_joint"][3] * Utility.s_rad_to_deg;
            robot_best_pos_5.Value = (double)config_data["robot_best_joint"][4] * Utility.s_rad_to_deg;
            robot_best_pos_6.Value = (double)config_data["robot_best_joint"][5] * Utility.s_rad_to_deg;

            radius_little.Value = (double)config_data["radius_little"];
            length_little.Value = (double)config_data["length_little"];
            area_little.Value = (double)config_data["area_little"];
            radius_hole.Value = (double)config_data["radius_hole"];

            rw_move_tol.Value = (double)config_data["robot_workpiece_move_tol"];
            move_tol.Value = (double)config_data["move_tol"];

            // The stored integers are used directly as item indexes, so the item order in these
            // combo boxes must match the backend's numbering.
            Combox_InvType.SelectedIndex = (Int32)config_data["control_method"];
            Combox_motion_mode.SelectedIndex = (Int32)config_data["motion_mode"];

            single_face_line_fillter.IsChecked = (bool)config_data["single_face_line_fillter"];

            face_display_mode.SelectedIndex = (Int32)config_data["face_display_mode"];

            // The boolean is mapped to an index, true to 0 and false to 1; ToBackService reverses
            // this by testing SelectedIndex == 0.
            anti_aliasing.SelectedIndex = (bool)config_data["anti_aliasing"] ? 0 : 1;

            import_unit.Value = (double)config_data["import_unit"];
            simply_max_time.Value = (double)config_data["simply_max_time"];

            is_auto_placement.IsChecked = (bool)config_data["is_auto_placement"];

            // r_speed, p_speed and b_speed are read as four-element arrays in the order mv, ma,
            // cv, ca, matching the arrays written back.
            joint_mv.Value = (double)config_data["r_speed"][0];
            joint_ma.Value = (double)config_data["r_speed"][1];
            joint_cv.Value = (double)config_data["r_speed"][2];
            joint_ca.Value = (double)config_data["r_speed"][3];

            ex_mv.Value = (double)config_data["p_speed"][0];
            ex_ma.Value = (double)config_data["p_speed"][1];
            ex_cv.Value = (double)config_data["p_speed"][2];
            ex_ca.Value = (double)config_data["p_speed"][3];

            p_mv.Value = (double)config_data["b_speed"][0];
            p_ma.Value = (double)config_data["b_speed"][1];
            p_cv.Value = (double)config_data["b_speed"][2];
            p_ca.Value = (double)config_data["b_speed"][3];

            job_TCP.Value = (double)config_data["job_line_speed"];
            move_TCP.Value = (double)config_data["move_line_speed"];

            up_paint_radius.Value = (double)config_data["up_paint_radius"];
            down_paint_radius.Value = (double)config_data["down_paint_radius"];
            paint_length.Value = (double)config_data["paint_length"];
            is_painted.IsChecked = (bool)config_data["is_paint_context"];

            // These two values are read as integers, but ToBackService writes the controls' Value
            // properties back without converting them.
            auto_save_time.Value = (Int32)config_data["auto_save_time"];
            auto_save_num.Value = (Int32)config_data["auto_save_num"];
            // The colour is converted from a JArray through ColorLayerForm, and
            // ColorLayerForm.ColorLayerToJObject produces the matching form on the way back.
            _colorPicker.SelectedColor = ColorLayerForm.JObjectToColorLayer((JArray)config_data["color_paint"]);
            save_view_dir.SelectedIndex = (Int32)config_data["save_view_dir"];
            quick_solve.IsChecked = (bool)config_data["quick_solve"];
            is_running_collisioned.IsChecked = (bool)config_data["is_running_collisioned"];
            m_loading = false;

            #endregion 机器人基本参数
        }

        // 将全局参数设置值告诉底层对于机器人控制软件
        private void ToBackService(bool quit_envent = false)
        {
            #region 机器人基本参数

            // A fresh object is built on every call and filled from every control, so the backend
            // always receives a full snapshot rather than only the changed field.
            JObject tmp_config_json = new JObject();

            JArray robot_best_joint = new JArray();

            robot_best_joint.Add(robot_best_pos_1.Value * Utility.s_deg_to_rad);
            robot_best_joint.Add(robot_best_pos_2.Value * Utility.s_deg_to_rad);
            robot_best_joint.Add(robot_best_pos_3.Value * Utility.s_deg_to_rad);
            robot_best_joint.Add(robot_best_pos_4.Value * Utility.s_deg_to_rad);
            robot_best_joint.Add(robot_best_pos_5.Value * Utility.s_deg_to_rad);
            robot_best_joint.Add(robot_best_pos_6.Value * Utility.s_deg_to_rad);
            tmp_config_json["robot_best_joint"] = robot_best_joint;

            // Quit is true only when the call comes from CloseForm; every other caller uses the
            // default false.
            tmp_config_json["Quit"] = quit_envent;
            tmp_config_json["radius_little"] = radius_little.Value;
            tmp_config_json["length_little"] = length_little.Value;
            tmp_config_json["area_little"] = area_little.Value;
            tmp_config_json["radius_hole"] = radius_hole.Value;

            tmp_config_json["move_tol"] = move_tol.Value;
            tmp_config_json["robot_workpiece_move_tol"] = rw_move_tol.Value;

            tmp_config_json["import_unit"] = import_unit.Value;

            tmp_config_json["simply_max_time"] = simply_max_time.Value;

            tmp_config_json["face_display_mode"] = face_display_mode.SelectedIndex;
            tmp_config_json["single_face_line_fillter"] =
                single_face_line_fillter.IsChecked.Value;

            tmp_config_json["control_method"] = Combox_InvType.SelectedIndex;

            tmp_config_json["motion_mode"] = Combox_motion_mode.SelectedIndex;

            tmp_config_json["job_line_speed"] = job_TCP.Value;
            tmp_config_json["move_line_speed"] = move_TCP.Value;

            // This writes true for index 0 and false for any other index, the reverse of the
            // mapping in LoadParameter.
            tmp_config_json["anti_aliasing"] = anti_aliasing.SelectedIndex == 0;
            tmp_config_json["save_view_dir"] = save_view_dir.SelectedIndex;

            tmp_config_json["up_paint_radius"] = up_paint_radius.Value;
            tmp_config_json["down_paint_radius"] = down_paint_radius.Value;
            tmp_config_json["paint_length"] = paint_length.Value;
            tmp_config_json["is_paint_context"] = is_painted.IsChecked.Value;
            tmp_config_json["is_auto_placement"] = is_auto_placement.IsChecked;
            tmp_config_json["color_paint"] = ColorLayerForm.ColorLayerToJObject(_colorPicker);

            tmp_config_json["auto_save_time"] = auto_save_time.Value;
            tmp_config_json["auto_save_num"] = auto_save_num.Value;

            tmp_config_json["quick_solve"] = quick_solve.IsChecked.Value;
            tmp_config_json["is_running_collisioned"] = is_running_collisioned.IsChecked.Value;

            #endregion 机器人基本参数
            #region 机器人参数
            // Each speed array is written in the order mv, ma, cv, ca, the same order
            // LoadParameter reads indexes 0 to 3.
            tmp_config_json["r_speed"] = new JArray() { joint_mv.Value, joint_ma.Value, joint_cv.Value, joint_ca.Value };
            tmp_config_json["p_speed"] = new JArray() { ex_mv.Value, ex_ma.Value, ex_cv.Value, ex_ca.Value };
            tmp_config_json["b_speed"] = new JArray() { p_mv.Value, p_ma.Value, p_cv.Value, p_ca.Value };

            #endregion 机器人参数
            // The object is serialized to JSON text before being passed to the backend.
            Proxyer.Instance.SetAppData("SetConfig", tmp_config_json.ToString());
        }

        #region 事件

        // 参数改变事件
        private void ChangeParameter(object sender, RoutedEventArgs e)
        {
            // Unlike the selection handler, this one does not check m_loading, so any event it
            // receives during a load also triggers a full send.
            ToBackService();
        }

        // 关闭窗体的逻辑
        private void CloseForm()
        {
            // The settings are sent with Quit set to true before the window is hidden, so both the
            // close button and the OK button deliver the final values.
            ToBackService(true);
            Visibility = Visibility.Hidden;
        }

        // 点击确定按钮事件
        private void OKEvent(object sender, RoutedEventArgs e)
        {
            CloseForm();
        }

        private void _colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (_colorPicker == null) return;
        }
        #endregion

        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The backend is asked to reload its configuration, with an empty payload, and the
            // controls are then refilled from the result.
            Proxyer.Instance.SetAppData("UpdateConfigByLocal", "");
            LoadParameter();
        }
    }
}
