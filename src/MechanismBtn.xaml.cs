/*
 * A library button that shows a model's thumbnail and name and loads the model when clicked.
 * SetInfo takes the library record (ID, Name, Time, Path), loads the thumbnail named by ID from
 * the image folder or a bundled image if it is missing, sets the bound name that LibItem searches
 * by, and builds a tooltip with the image, name, ID and time. LoadMechnismModel joins the record's
 * Path to the library root and passes it to Utility.OnLoadEntity.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace ZenlaRia
{
    /// <summary>
    /// MechanismBtn.xaml 的交互逻辑
    /// </summary>
    public partial class MechanismBtn : UserControl
    {
        /// <summary>
        /// Bound as the DataContext; a change is raised only when the name actually differs.
        /// </summary>
        public class ModelData : NotifyPropertyBase
        {
            public string ObjName
            {
                get => _objName;
                set {
                    if(_objName != value)
                    {
                        _objName = value;
                        OnPropertyChanged("ObjName");
                    }
                }
            }
            private string _objName = "";
        }
        private ModelData _bindData = new ModelData();

        public MechanismBtn()
        {
            InitializeComponent();
            this.DataContext = _bindData;
        }

        public ModelData GetBindData()
        {
            return _bindData;
        }

        JObject m_data = null;
        public void SetInfo(JObject js)
        {
            if (js != null)
            {
                m_data = js;

                BitmapImage bi = new BitmapImage();
                //下面设置 bi 属性  
                bi.BeginInit();
                //不用生成缓存
                bi.CacheOption = BitmapCacheOption.OnLoad;
                //忽略图像缓存
                bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                // Same name pattern LibItem uses when exporting the screenshot; OnLoad with
                // IgnoreImageCache reads the file now, so a re-exported image replaces the earlier
                // one.
                string path = MechanismLibForm.m_root_model_img_path + "\\" + (string)js["ID"] + MechanismLibForm.img_suffix;
                if (File.Exists(path))
                {
                    bi.UriSource = new Uri(path, UriKind.Absolute);//path是图片的字符串路径
                    bi.EndInit();
                }
                else
                {
                    // The fallback image comes from the application's resources and needs no
                    // BeginInit or EndInit.
                    bi = new BitmapImage(new Uri("/Resources/main_white.png", UriKind.Relative));
                }
                image.Source = bi;

                _bindData.ObjName = (string)js["Name"];

                StackPanel panel = new StackPanel();
                panel.Orientation = Orientation.Vertical;
                //图片
                Image show_image = new Image();
                // The tooltip reuses the same bitmap as the button image.
                show_image.Source = bi;
                RenderOptions.SetBitmapScalingMode(show_image, BitmapScalingMode.HighQuality);
                panel.Children.Add(show_image);

                TextBlock tip_text = new TextBlock();
                tip_text.FontFamily = new FontFamily("Microsoft YaHei Light");
                tip_text.FontSize = 11;
                tip_text.TextWrapping = TextWrapping.Wrap;
                tip_text.TextAlignment = TextAlignment.Center;
                tip_text.Text = _bindData.ObjName + "\n" + (string)js["ID"] + "\n生成时间：" + (string)js["Time"];
                panel.Children.Add(tip_text);

                this.panel.ToolTip = panel;
            }
        }
        public void ClearCache()
        {
        }

        private async void LoadMechnismModel(object sender, RoutedEventArgs e)
        {
            // Does nothing until SetInfo has given a record with a Path.
            if (m_data != null && m_data["Path"]!= null)
            {
                string path = MechanismLibForm.m_root_path + (string)m_data["Path"];
                // A missing file is logged as critical and nothing is loaded.
                if (!File.Exists(path))
                {
                    LogListViewer.Instance.AddLogToBackServer(LoggerLevel.critical, "装置库数据异常，找不到当前模型数据，请检查重试!");
                    return;
                }

                await Utility.OnLoadEntity(path);
            }
        }
    }
}
