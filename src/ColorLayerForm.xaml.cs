/*
 * Edits the colour and material of the node selected in AssembleTree by exchanging JSON command
 * parameters through Proxyer. InitializeParam begins the edit command and fills the picker and
 * material list from a "GetLayer" query. After that, each user change in either control sends both
 * values back as "ChangeLayer". The update flag gates this for every path: it is false while the
 * controls are being filled in code, so those changes are not echoed back, and "Commit" clears it
 * so nothing more is sent. Colours travel as a four-element R, G, B, A array with each value in
 * 0..1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TreeViewEx;
using Xceed.Wpf.Toolkit;

namespace ZenlaRia
{
    /// <summary>
    /// ColorLayerForm.xaml 的交互逻辑
    /// </summary>
    public partial class ColorLayerForm : UserControl,IBaseForm
    {
        /// <summary>
        /// Gates both change handlers; it starts false so the default selection made in the
        /// constructor is not sent.
        /// </summary>
        private bool update = false;
        public ColorLayerForm()
        {
            InitializeComponent();
            // The position of each entry is the material number exchanged as "Material", so
            // reordering or inserting entries changes what is sent and shown.
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Brass" });
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Bronze"});
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Copper" });
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Gold" });
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Pewter" });
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Plastered" });
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Plastified" });
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Silver" });
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Steel" });
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Stone" });
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Shiny Plastified" });
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Satin" });
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Metalized" });
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Ionized" });
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Chrome" });
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Aluminum" });
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Obsidian"});
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Neon"});
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Jade"});
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Charcoal"});
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Water"});
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Glass"});
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Diamond"});
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Transparent"});
            _materialComboBox.Items.Add(new ComboBoxItem { Content = "Default"});

            // Selects "Default", which sits at index 24 of the 25 entries.
            _materialComboBox.SelectedIndex = _materialComboBox.Items.Count - 1; 
        }

        void IBaseForm.InitializeParam(JObject data)
        {
            Proxyer.Instance.BeginCmd(CommandType.kShapeEntityEditerCmd);

            UpdateUi();

            update = true;
        }

        bool IBaseForm.UpdateParam(string aname)
        {
            // Every name returns true, and "CheckState" takes no action here.
            if (aname == "CheckState")
            {
            }
            else if (aname == "Commit")
            {
                // Sends "Cancel" to the proxy, then clears update so later control changes send no
                // further "ChangeLayer" requests.
                Proxyer.Instance.SetCmdParam("Cancel", "");
                update =false;
            }
            return true;
        }
        void IBaseForm.MouseRelease(ButtonData data)
        {
            // Only a left-button release re-reads the layer, so the controls follow whatever node
            // is current after the click.
            if (data.button_ == System.Windows.Input.MouseButton.Left)
            {
                UpdateUi();
            }
        }
        void IBaseForm.InitialAllState()
        {

        }
        private void UpdateUi()
        {
            // Cleared first so the SelectedColor and SelectedIndex assignments below do not fire
            // UpdateMdlLayer and send the values just read straight back.
            update = false;
            if (AssembleTree.CurrentNode != null)
            {
                JObject obj = new JObject();
                obj["ID"] = AssembleTree.CurrentNode.rootModelNode.ID;
                obj["SubIndex"] = AssembleTree.CurrentNode.m_hash_index;
                // ID plus SubIndex identify the node; a null reply leaves the controls unchanged.
                JObject ret = Proxyer.Instance.GetCmdParam("GetLayer", obj.ToString());//工具
                if (ret != null)
                {
                    JArray colorArr = (JArray)ret["EntityColor"];
                    _colorPicker.SelectedColor = JObjectToColorLayer(colorArr);
                    // The material number from the reply is used directly as the list position.
                    _materialComboBox.SelectedIndex  = (int)ret["Material"];
                }
            }
            update = true;
        }

        /// <summary>
        /// Maps a four-element 0..1 array to a Color; null or any other length gives the default
        /// Color with all channels zero. Each cast truncates, e.g. 0.5 * 255 = 127.5 becomes 127,
        /// which returns from ColorLayerToJObject as about 0.498.
        /// </summary>
        public static Color JObjectToColorLayer(JArray data)
        {
            Color color=new Color();
            if (data != null && data.Count == 4)
            {
                color.R = (byte)((double)data[0] * 255);
                color.G = (byte)((double)data[1] * 255);
                color.B = (byte)((double)data[2] * 255);
                color.A = (byte)((double)data[3] * 255);
            }
            return color;
        }
        /// <summary>
        /// Inverse of JObjectToColorLayer, producing the R, G, B, A array that UpdateMdlLayer
        /// sends.
        /// </summary>
        public static JArray ColorLayerToJObject(ColorPicker picker)
        {
            JArray data = new JArray();
            // An empty picker gives the default Color, as JObjectToColorLayer does for no data;
            // each byte is mapped back to 0..1, e.g. 255 / 255.0 = 1.0.
            Color color = picker.SelectedColor ?? new Color();
            data.Add(color.R / 255.0);
            data.Add(color.G / 255.0);
            data.Add(color.B / 255.0);
            data.Add(color.A / 255.0);
            return data;
        }
        /// <summary>
        /// Sends the material index and the colour together, so a change in either control also
        /// resends the other; with no current node nothing is sent.
        /// </summary>
        private void UpdateMdlLayer()
        {
            if (AssembleTree.CurrentNode != null)
            {
                JObject param = new JObject();
                param["ID"] = AssembleTree.CurrentNode.rootModelNode.ID;
                param["SubIndex"] = AssembleTree.CurrentNode.m_hash_index;
                param["Material"] = _materialComboBox.SelectedIndex;
                param["EntityColor"] = ColorLayerToJObject(_colorPicker);
                Proxyer.Instance.SetCmdParam("ChangeLayer", param.ToString());
            }
        }
        private void _colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            // Returns early when the field is not yet assigned or update is false, so only user
            // edits made while editing is active reach UpdateMdlLayer.
            if (_colorPicker == null || !update) return;
            UpdateMdlLayer();
        }

        private void pick_Click(object sender, RoutedEventArgs e)
        {
            if (pick == null || !update) return;
            if (pick.IsChecked.GetValueOrDefault())
            {

            }
            else
            {

            }
        }

        private void _materialComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_materialComboBox == null || !update) return;
            UpdateMdlLayer();
        }
    }
}
