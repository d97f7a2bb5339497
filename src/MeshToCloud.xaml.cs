/*
 * Runs the mesh-to-cloud command and its settings form. Opening the form starts the command on the
 * proxy. The sample button sends number_samples and leaf_size and colors the panel by the reply's
 * "Return" flag, and that color decides whether the docking window's OK button is enabled. On
 * "Commit" the form loads the "AddModels" data into the assembly tree.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZenlaRia
{
    /// <summary>
    /// MeshToCloud.xaml 的交互逻辑
    /// </summary>
    public partial class MeshToCloud : BaseParaSettingForm, IBaseForm
    {
        public MeshToCloud()
        {
            // Cleared while controls load, so that UpdateFormBackground and GetPlanPara return
            // early for any change events raised during InitializeComponent.
            m_update = false;
            InitializeComponent();
            m_update = true;
        }
        public void InitializeParam(JObject data)
        { 
             
                m_update = true;
              
                // ParamChanged runs before m_data is assigned, so it sees the previous data, not
                // the incoming data.
                ParamChanged();
            m_data = data;
            Proxyer.Instance.BeginCmd(CommandType.kMeshToCloudCmd, m_data);

        }
        public bool UpdateParam(string name)
        {
            if (name == "Commit")
            {
                var js = Proxyer.Instance.GetCmdData("AddModels");
                if (js != null)
                    if (MainWindow.GetInstance().GetAssembleTree().UpdateItemNOdeFromLayoutJson(js))
                    {
                        MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.trace, "离散点云模型导入系统", "");
                        MainWindow.GetInstance().SynchronContext();
                    }
                // The commit parameter is reset whether or not "AddModels" data came back or the
                // tree update succeeded.
                Proxyer.Instance.SetCmdParam("Commit", "");
            }
            CheckBtnOKEnable();

            return true;
        }
        void IBaseForm.MouseRelease(ButtonData data)
        {

        }
        void IBaseForm.InitialAllState()
        {

        }

        protected override void UpdateFormBackground(bool suc)
        {
            if (!m_update) return;
            if (suc)
            {
                samples_btn_panel.Background = successColor;
                samples_btn.BorderBrush = successBorder;
            }
            else
            {
                samples_btn_panel.Background = failColor;
                samples_btn.BorderBrush = failBorderColor;
            }
        }
        protected override void CheckBtnOKEnable()
        {
            // The OK button's state follows the panel color, so it is enabled only after the last
            // sample run returned true.
            MainWindowDocking.Instance.CheckBtnOKEnable(samples_btn_panel.Background == successColor);
        }
        private JObject GetPlanPara()
        {
            if (!m_update) return null;
            JObject posData = new JObject();
            posData["number_samples"] = number_samples.Value;
            posData["leaf_size"] = leaf_size.Value;
            return posData;
        }
        void ParaChanged(object sender, TextChangedEventArgs e)
        {
            ParamChanged();
        }
        private async void btnUpdateSamplesCloud_Click(object sender, RoutedEventArgs e)
        {
            var js = GetPlanPara();
            // The proxy call runs through ThreadAction and replaces js with the proxy's reply.
            await MainWindow.Instance.ThreadAction(() =>
            {
                js = Proxyer.Instance.SetAndGetCmdParam("SamplesCloud", js.ToString());
            }, false);
            if (js != null)
                UpdateFormBackground((bool)js["Return"]);
            CheckBtnOKEnable();
        }
    }
}
