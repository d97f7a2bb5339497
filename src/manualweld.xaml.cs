/*
 * Runs a WPF form for building a weld path by hand, driven by a backend through Proxyer command
 * strings. The form starts in an extraction stage: the user picks a method, extraction options and
 * two features, and the backend's "extractState" is read back into the button colours.
 * UpdateParam, called with a name such as "CheckState" or "Commit", moves the form into a
 * path-editing stage, where rotation and plan parameters are sent. The first Commit only leaves
 * extraction; a later Commit stores the path through ContextEntityManager. While m_update is
 * false, outgoing updates from handlers that check it are suppressed.
 */
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ZenlaRia
{
    /// <summary>
    /// ManualWeld.xaml 的交互逻辑
    /// </summary>
    public partial class ManualWeld : BaseParaSettingForm, IBaseForm
    {
        /// <summary>
        /// True during the extraction stage. Commit or a CheckState reply with IsEdit set clears
        /// it. It decides whether Commit only switches views and whether a left mouse release
        /// checks for an added path.
        /// </summary>
        bool m_extra_mode = true;
        public ManualWeld()
        {
            // Clearing m_update around InitializeComponent stops change events raised while the
            // XAML loads from sending rotation or extraction data to the backend.
            m_update = false;
            InitializeComponent();
            m_update = true;
        }

        /// <summary>
        /// Resets the form to the extraction stage and then pushes the current extraction options.
        /// m_update is set first so ExtractedParaToBack is not suppressed.
        /// </summary>
        public void InitializeParam(JObject data)
        {
            m_update = true;
            // If the index actually changes, this raises CheckBoxExtractMethod, which also sends
            // "changeMethod".
            cb_weld_extra_mathod.SelectedIndex = 0;
            // 初始化焊缝提取按钮状态
            weld_extract.Background = Brushes.Gray;
            weld_extract.Content = "未提取";
            
            // 初始化特征选择按钮状态
            pnt_one.Background = Brushes.Gray;
            pnt_two.Background = Brushes.Gray;
            // Feature 1 is usable again after an earlier pick locked it; feature 2 only becomes
            // usable after the backend reports that feature 1 is picked.
            pnt_one.IsEnabled = true;
            pnt_two.IsEnabled = false; // 第二个按钮在第一个选中前不可用
            m_extra_mode = true;

            edit_path.Visibility = Visibility.Collapsed;
            extra_path.Visibility = Visibility.Visible;
            // Offset and rotation controls and the OK button stay disabled until MouseRelease sees
            // that the backend has added a path.
            SetSelectPathState(false);
            ParamChanged();
            ExtractedParaToBack();
        }

        /// <summary>
        /// Returns false only when a Commit is absorbed by leaving extraction mode; every other
        /// path returns true. Feature and extraction colours are refreshed before the name is
        /// dispatched.
        /// </summary>
        public bool UpdateParam(string name)
        {
            // A null reply returns before any name handling, so CheckState and Commit are skipped
            // too.
            JObject info = Proxyer.Instance.GetCmdData("extractState");
            if (info == null)
                return true;

            if ((bool)info["hasEdge"])
            {
                weld_extract.Background = Brushes.GreenYellow;
                weld_extract.Content = "已提取";
            }
            else
            {
                weld_extract.Background = Brushes.Gray;
                weld_extract.Content = "未提取";
            }

            // State 2 marks feature 1 as picked and re-enables both buttons; state 3 marks both.
            // Any other value only greys them and leaves IsEnabled alone, so buttons locked by
            // BtnFirSelect or BtnSecSelect stay locked until the state reaches 2 or 3.
            var editState = (int)info["editFeatureState"];
            if(editState == 2)
            {
                pnt_one.Background = Brushes.GreenYellow;
                pnt_two.Background = Brushes.Gray;
                pnt_one.IsEnabled = true;
                pnt_two.IsEnabled = true;
            }
            else if(editState == 3)
            {
                pnt_one.Background = Brushes.GreenYellow;
                pnt_two.Background = Brushes.GreenYellow;
                pnt_one.IsEnabled = true;
                pnt_two.IsEnabled = true;
            }
            else
            {
                pnt_one.Background = Brushes.Gray;
                pnt_two.Background = Brushes.Gray;
            }

            if (name == "CheckState")
            {
                JObject result = Proxyer.Instance.GetCmdData("GetBasePathInfo");
                if (result == null)
                {
                    return true;
                }

                UpdateUIPlanPara();
                if ((bool)result["IsEdit"])
                {
                    IsEnabled = true;
                    m_extra_mode = false;
                    edit_path.Visibility = Visibility.Visible;
                    extra_path.Visibility = Visibility.Collapsed;
                    // Green when the backend reports that no remap is needed, red otherwise.
                    UpdateFormBackground(!(bool)result["NeedRemap"]);
                }
            }
            else if(name == "Commit")
            {
                // Switches to the edit view and puts the backend in edit-position state without
                // saving anything. Returning false tells the caller the commit was not completed.
                if(m_extra_mode)
                {
                    m_extra_mode = false;
                    edit_path.Visibility = Visibility.Visible;
                    extra_path.Visibility = Visibility.Collapsed;
                    ParamChanged();
                    Proxyer.Instance.SetCmdParam("SetEditPathPosState","");
                    CheckBtnOKEnable();
                    return false;
                }

                var basePath = Proxyer.Instance.GetCmdData("GetBasePathInfo");
                if (basePath == null)
                {
                    return true;
                }

                // The path is tagged with the command type before it is stored. A planned new path
                // is added, an edited path is updated, and an unplanned new path is stored in
                // neither way, yet "Commit" is still sent.
                basePath["EditCmd"] = (int)CommandType.kAdvancedExtractWeldCommand;
                // 对路径进行添加
                // 手动添加的路径和MES不应该有任何关联性，不应该添加ProID
                if ((bool)basePath["IsEdit"] == false && (bool)basePath["Planed"])
                {
                    ContextEntityManager.Instance.AddPathToSystem(basePath);
                }
                else if((bool)basePath["IsEdit"])
                {
                    ContextEntityManager.Instance.UpdatePathData(basePath);
                }
                
                Proxyer.Instance.SetCmdParam("Commit", "");
                return true;   
            }

            CheckBtnOKEnable();
            return true;
        }

        /// <summary>
        /// Acts only on the left button in extraction mode. It enables the path controls once the
        /// backend reports Added, and never disables them here.
        /// </summary>
        void IBaseForm.MouseRelease(ButtonData data)
        {
            if(data.button_ == MouseButton.Left)
            {
                if (m_extra_mode)
                {
                    JObject result = Proxyer.Instance.GetCmdData("GetBasePathInfo");
                    if(result != null && (bool)result["Added"])
                    {
                        SetSelectPathState(true);
                    }
                }
            }
        }

        void IBaseForm.InitialAllState()
        {
        }

        /// <summary>
        /// Also sets the OK button straight from flag, bypassing the success-colour test in
        /// CheckBtnOKEnable.
        /// </summary>
        void SetSelectPathState(bool flag)
        {
            offset_path.IsEnabled = flag;
            rotation_edit.IsEnabled = flag;
            MainWindowDocking.Instance.CheckBtnOKEnable(flag);
        }

        /// <summary>
        /// Loads the same five keys that GetPlanPara writes, so a send and reload round-trips.
        /// Setting these controls can raise their change handlers, which call ParamChanged.
        /// </summary>
        protected override void UpdatePlanPara()
        {
            JObject obj = Proxyer.Instance.GetCmdData("GetPathPara");
            if(obj != null)
            {
                weld_length.Value = (double)obj["WeldWireLength"];
                reverse_dir.IsChecked = (bool)obj["Reverse"];
                back_dis.Value = (double)obj["BackDis"];
                pull_degree.Value = (double)obj["PullDegree"];
                weld_comboBox.SelectedIndex = (int)obj["WeldPose"];
            }
        }

        /// <summary>
        /// Reverse holds the nullable IsChecked value as it stands.
        /// </summary>
        JObject GetPlanPara()
        {
            var s = new JObject();
            s["WeldWireLength"] = weld_length.Value;
            s["Reverse"] = reverse_dir.IsChecked;
            s["BackDis"] = back_dis.Value;
            s["PullDegree"] = pull_degree.Value;
            s["WeldPose"] = weld_comboBox.SelectedIndex;
            return s;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Proxyer.Instance.SetCmdParam("Cancel", "");
        }

        private void btnCommit_Click(object sender, RoutedEventArgs e)
        {
            Proxyer.Instance.SetCmdParam("Commit", "");
        }

        /// <summary>
        /// Returns while stack_sphere is still null, as during XAML loading. Methods 0 and 2 share
        /// the edge-pick label; only method 1 shows the sphere panel. The raw index is sent in
        /// every case.
        /// </summary>
        private void CheckBoxExtractMethod(object sender, SelectionChangedEventArgs e)
        {
            if(stack_sphere == null)
            {
                return;
            }
            stack_sphere.Visibility = Visibility.Collapsed;
            switch (cb_weld_extra_mathod.SelectedIndex)
            {
                case 0:
                    
                    label_method.Content = "选取边";
                    break;
                case 1:
                    label_method.Content = "位置点";
                    stack_sphere.Visibility = Visibility.Visible;
                    break;
                case 2:
                    label_method.Content = "选取边";
                    break;
                default:
                    break;
            }

            JObject obj = new JObject();
            obj["Method"] = cb_weld_extra_mathod.SelectedIndex;
            Proxyer.Instance.SetCmdParam("changeMethod", obj.ToString());
        }

        /// <summary>
        /// RotTextChanged is detached while the text box is set, so the two handlers do not trigger
        /// each other and send "manualRotate" twice.
        /// </summary>
        private void RotSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_update == false)
            {
                return;
            }

            degree_rot.TextChanged -= RotTextChanged;
            degree_rot.Value = slider_rot.Value;
            degree_rot.TextChanged += RotTextChanged;

            SetRotateData();
        }

        /// <summary>
        /// Mirror of RotSliderChanged: the slider handler is detached while the slider follows the
        /// text value.
        /// </summary>
        private void RotTextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_update == false)
            {
                return;
            }

            slider_rot.ValueChanged -= RotSliderChanged;
            slider_rot.Value = degree_rot.Value;
            slider_rot.ValueChanged += RotSliderChanged;

            SetRotateData();
        }

        private void BtnOptimizePath(object sender, RoutedEventArgs e)
        {
            Proxyer.Instance.SetCmdParam("targetPathEulerOptimize","");
        }

        /// <summary>
        /// Zeroing both controls with m_update off keeps the handlers from sending a 0° rotation;
        /// "recover" is sent instead.
        /// </summary>
        private void BtnRecoverPath(object sender, RoutedEventArgs e)
        {
            m_update = false;
            slider_rot.Value = degree_rot.Value = 0;
            m_update = true;
            Proxyer.Instance.SetCmdParam("recover", "");
        }

        /// <summary>
        /// Axis is the combo index plus one, so index 0 sends axis 1. replace is true only when
        /// called from BtnReplacePath.
        /// </summary>
        private void SetRotateData(bool a_check = false)
        {
            JObject obj = new JObject();
            obj["axis"] = cb_weld_eular.SelectedIndex + 1;
            obj["degree"] = degree_rot.Value;
            obj["replace"] = a_check;

            Proxyer.Instance.SetCmdParam("manualRotate", obj.ToString());
        }

        /// <summary>
        /// Sends the current angle with replace set first. It then zeroes both controls with their
        /// handlers detached so the reset is not sent as a new rotation, and finally asks the
        /// backend to replace the path.
        /// </summary>
        private void BtnReplacePath(object sender, RoutedEventArgs e)
        {
            SetRotateData(true);
            slider_rot.ValueChanged -= RotSliderChanged;
            degree_rot.TextChanged -= RotTextChanged;
            degree_rot.Value = slider_rot.Value = 0.0;
            degree_rot.TextChanged += RotTextChanged;
            slider_rot.ValueChanged += RotSliderChanged;
            Proxyer.Instance.SetCmdParam("replacePath", "");
        }

        /// <summary>
        /// State 0 selects feature 1. Both buttons stay disabled until UpdateParam reads
        /// editFeatureState 2 or 3.
        /// </summary>
        private void BtnFirSelect(object sender, RoutedEventArgs e)
        {
            JObject obj = new JObject();
            obj["State"] = 0;
            Proxyer.Instance.SetCmdParam("selectFeature", obj.ToString());
            pnt_one.IsEnabled = false;
            pnt_two.IsEnabled = false;
        }

        /// <summary>
        /// State 1 selects feature 2, with the same locking as BtnFirSelect.
        /// </summary>
        private void BtnSecSelect(object sender, RoutedEventArgs e)
        {
            JObject obj = new JObject();
            obj["State"] = 1;
            Proxyer.Instance.SetCmdParam("selectFeature", obj.ToString());
            pnt_one.IsEnabled = false;
            pnt_two.IsEnabled = false;
        }

        /// <summary>
        /// On a reply, the controls are reloaded with whatever the backend returned and the colour
        /// follows "Return". On a null reply the colour is left as it was. OK enablement then
        /// follows the colour.
        /// </summary>
        private void btnUpdateWeld_Click(object sender, RoutedEventArgs e)
        {
            var param = GetPlanPara();
            var resultData = Proxyer.Instance.SetAndGetCmdParam("updateWeldParam", param.ToString());
            if (resultData != null)
            {
                UpdatePlanPara();
                UpdateFormBackground((bool)resultData["Return"]);
            }
            CheckBtnOKEnable();
        }

        private void btnReverse_Click(object sender, RoutedEventArgs e)
        {
            JObject obj = new JObject();
            // The direction is sent at once instead of waiting for the update button.
            obj["Reverse"] = (sender as ToggleButton).IsChecked.Value;
            Proxyer.Instance.SetCmdParam("ReverseDir", obj.ToString());
            ParamChanged();
        }

        private void EditDataContextChanged(object sender, TextChangedEventArgs e)
        {
            ParamChanged();
        }

        /// <summary>
        /// Skipped while m_update is false. The brushes set here are what CheckBtnOKEnable compares
        /// against.
        /// </summary>
        protected override void UpdateFormBackground(bool suc)
        {
            if(!m_update) 
                return;       
            if(suc)
            {
                btnUpdateweld.Background = successColor;
                updateweldParam.BorderBrush = successBorder;
            }
            else
            {
                btnUpdateweld.Background = failColor;
                updateweldParam.BorderBrush = failBorderColor;
            }
        }

        protected override void CheckBtnOKEnable()
        {
            // Brushes compare by reference, so OK is enabled only when the exact successColor
            // instance is the current background.
            MainWindowDocking.Instance.CheckBtnOKEnable(btnUpdateweld.Background == successColor);
        }

        private void AdvancedChanged(object sender, RoutedEventArgs e)
        {
            ParamChanged();
        }

        private void weld_comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ParamChanged();
        }

        /// <summary>
        /// Reads the four extraction keys that ExtractedParaToBack writes.
        /// </summary>
        private void UpdateExtractedPara()
        {
            JObject obj = Proxyer.Instance.GetCmdData("GetExtractedWeldPara");
            if(obj != null)
            {
                angle_check.IsChecked = (bool)obj["AngleCheck"];
                sphere_radius.Value = (double)obj["Radius"];
                series_weld_check.IsChecked = (bool)obj["SeriesChecked"];
                extracte_normal.IsChecked = (bool)obj["NormalFaceEdge"];
            }
        }

        /// <summary>
        /// Sends all four extraction options together on any single change, unless m_update is
        /// false.
        /// </summary>
        private void ExtractedParaToBack()
        {
            if(!m_update)
                return;

            JObject obj = new JObject();
            obj["AngleCheck"] = angle_check.IsChecked;
            obj["Radius"] = sphere_radius.Value;
            obj["SeriesChecked"] = series_weld_check.IsChecked;
            obj["NormalFaceEdge"] = extracte_normal.IsChecked;

            Proxyer.Instance.SetCmdParam("ExtractedWeldPara", obj.ToString());
        }

        private void ExtrctedParaChangedClicked(object sender, RoutedEventArgs e)
        {
            ExtractedParaToBack();
        }

        private void RadiusChanged(object sender, TextChangedEventArgs e)
        {
            ExtractedParaToBack();
        }
    }
}
