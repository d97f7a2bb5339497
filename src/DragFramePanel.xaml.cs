/*
 * Shows live readouts for a drag in one of three modes: 1 for distance, 2 for angle, and 4 for
 * position together with distance. SetMode chooses which panels are visible. UpdateData fills only
 * the labels that belong to the current mode, using keys read from the JSON data.
 */
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenlaRia
{
    /// <summary>
    /// DragFramePanel.xaml 的交互逻辑
    /// </summary>
    public partial class DragFramePanel : UserControl
    {
        /// <summary>
        /// Starts at -1, so UpdateData fills nothing until SetMode is called with 1, 2 or 4.
        /// </summary>
        int mode = -1;

        public DragFramePanel()
        {
            InitializeComponent();
        }

        public int GetMode()
        {
            return mode;
        }
        public void SetMode(int state)
        {
            // Repeating the current mode does nothing; a value other than 1, 2 or 4 is stored but
            // leaves visibility as it was.
            if (mode == state) return;
            mode = state;
            if (state == 1)//距离
            {
                pos_stack.Visibility = Visibility.Collapsed;
                rotate_stack.Visibility = Visibility.Collapsed;
                dis_stack.Visibility = Visibility.Visible;
            }
            else if (state == 2)//角度
            {
                dis_stack.Visibility = Visibility.Collapsed;
                rotate_stack.Visibility = Visibility.Visible;
                pos_stack.Visibility = Visibility.Collapsed;
            }
            else if (state == 4)//位置
            {
                rotate_stack.Visibility = Visibility.Collapsed;
                pos_stack.Visibility = Visibility.Visible;
                dis_stack.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Each mode reads only its own keys, and data must contain them. For example, mode 4 needs
        /// Dis, x, y and z; a missing key makes the indexer return null, so ToString throws.
        /// </summary>
        public void UpdateData(JObject data)
        {
            if (mode == 1)	//距离
            {
                dis_label.Content = data["Dis"].ToString();
            }
            else if (mode == 2)//角度
            {
                rotate.Content = data["Rotate"].ToString() + "°";
            }
            else if (mode == 4)
            {
                dis_label.Content = data["Dis"].ToString();
                x_pos.Content = data["x"].ToString();
                y_pos.Content = data["y"].ToString();
                z_pos.Content = data["z"].ToString();
            }
        }
    }
}
