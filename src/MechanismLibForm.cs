/*
 * Shows the saved mechanism models grouped by type and keeps their index file in step. The
 * constructor reads lib.json once and builds one LibItem per type in s_type_names. Each LibItem
 * gets the same JObject that sits under its type number in m_lib_data, so that object is shared
 * between the panel and the index. AddEntityToLib needs a constructed panel and hands the model to
 * the LibItem of its type. SynchronizationData writes m_lib_data back to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;

namespace ZenlaRia
{
    /// <summary>
    /// The mechanism library panel: one LibItem per mechanism type, holding a MechanismBtn per
    /// saved model. The library index lib.json keeps, per type number, the saved models by ID.
    /// </summary>
    public class MechanismLibForm : UserControl
    {
        public static MechanismLibForm Instance { get; private set; }

        /// <summary>
        /// Everything lives under the program's startup folder: type folders directly below this
        /// root, preview images in its img subfolder.
        /// </summary>
        public static string m_root_path = System.Windows.Forms.Application.StartupPath + "\\hzdata\\MechanismLib";
        public static string m_root_model_img_path = m_root_path + "\\img";
        public static string suffix = ".hzmpkg";
        public static string img_suffix = ".png";

        /// <summary>
        /// The mechanism types a model can be saved under, by EntityNodeType.
        /// </summary>
        static readonly Dictionary<int, string> s_type_names = new Dictionary<int, string>
        {
            { (int)EntityNodeType.kRobot, "机器人" },
            { (int)EntityNodeType.kPedestal, "基座" },
            { (int)EntityNodeType.kBench, "工作台" },
            { (int)EntityNodeType.kTool, "工具" },
        };

        /// <summary>
        /// Keys are type numbers written as strings (kRobot's int value, for example); each value
        /// is an object of models keyed by ID.
        /// </summary>
        JObject m_lib_data = new JObject();
        Dictionary<int, LibItem> m_items = new Dictionary<int, LibItem>();

        static string LibFile => m_root_path + "\\lib.json";

        public MechanismLibForm()
        {
            Instance = this;
            if (File.Exists(LibFile))
            {
                // If the file is malformed, the error is logged and the index stays an empty
                // object. The panel then starts with empty types, and the next SynchronizationData
                // writes that back.
                try
                {
                    m_lib_data = JObject.Parse(File.ReadAllText(LibFile));
                }
                catch (Exception e)
                {
                    LogListViewer.Instance.AddLogToBackServer(LoggerLevel.err, "装置库数据异常：" + e.Message);
                }
            }

            TextBox search = new TextBox();
            search.TextChanged += (s, e) =>
            {
                // Every change of the text is passed to all type items.
                foreach (var item in m_items.Values) item.SearchBtn(search.Text);
            };
            StackPanel panel = new StackPanel();
            foreach (var type in s_type_names)
            {
                string key = type.Key.ToString();
                // A missing entry, or one that is not an object, is replaced with a new empty
                // object stored in m_lib_data. Each listed type therefore ends up with an entry.
                if (!(m_lib_data[key] is JObject models))
                {
                    models = new JObject();
                    m_lib_data[key] = models;
                }
                LibItem item = new LibItem();
                item.SetNodeState(true);
                item.SetTitleName(type.Value);
                item.SetItemData(models);
                item.m_rel_path = "\\" + key;
                foreach (var model in models.Properties())
                {
                    item.AddBtnItem(model.Value as JObject);
                }
                m_items[type.Key] = item;
                panel.Children.Add(item);
            }
            DockPanel root = new DockPanel();
            DockPanel.SetDock(search, Dock.Top);
            root.Children.Add(search);
            root.Children.Add(new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = root;
        }

        /// <summary>
        /// Saves the model param["ID"] into the library under its type param["Type"].
        /// </summary>
        public static void AddEntityToLib(JObject param)
        {
            // Nothing is saved before the panel exists, or for a type outside the four listed.
            if (Instance == null || !Instance.m_items.TryGetValue((int)param["Type"], out LibItem item))
            {
                return;
            }
            // Each type gets its own folder, such as MechanismLib\<type number>, made if absent.
            Directory.CreateDirectory(m_root_path + item.m_rel_path);
            Directory.CreateDirectory(m_root_model_img_path);
            item.AddItemToLib(param);
        }

        /// <summary>
        /// Writes the library index to disk.
        /// </summary>
        public void SynchronizationData()
        {
            Directory.CreateDirectory(m_root_path);
            // The whole index is rewritten, replacing any earlier file.
            File.WriteAllText(LibFile, m_lib_data.ToString());
        }
    }
}
