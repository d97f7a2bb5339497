using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json.Linq;

namespace ZenlaRia
{
    /// <summary>
    /// Base of the parameter panels (PathManuEdit, ManualWeld, MeshToCloud). A changed parameter
    /// marks the panel as failed until its update button succeeds again, and OK follows that
    /// state.
    /// </summary>
    public class BaseParaSettingForm : UserControl
    {
        /// <summary>
        /// False while the panel fills its own controls, so their change handlers send nothing.
        /// </summary>
        protected bool m_update = true;
        protected JObject m_data = null;

        protected Brush successColor = new SolidColorBrush(Color.FromRgb(0x3C, 0x8D, 0x40));
        protected Brush successBorder = Brushes.LimeGreen;
        protected Brush failColor = new SolidColorBrush(Color.FromArgb(0x72, 0xB2, 0x11, 0x11));
        protected Brush failBorderColor = Brushes.Red;

        protected void ParamChanged()
        {
            UpdateFormBackground(false);
            CheckBtnOKEnable();
        }

        /// <summary>
        /// Reloads the parameter controls from the engine without sending them back.
        /// </summary>
        protected void UpdateUIPlanPara()
        {
            bool update = m_update;
            m_update = false;
            UpdatePlanPara();
            m_update = update;
        }

        protected virtual void UpdatePlanPara()
        {
        }

        protected virtual void CheckBtnOKEnable()
        {
        }

        protected virtual void UpdateFormBackground(bool suc)
        {
        }

        /// <summary>
        /// Called by the main window's timer while the panel is open.
        /// </summary>
        public virtual void TimmerUpdate()
        {
        }
    }
}
