/*
 * A collapsible node of a model library tree: a branch holds child LibItem nodes in title_lib, and
 * a leaf holds MechanismBtn buttons in panel_lib, kept by record ID in m_sub_btn. Nodes start as
 * leaves, so SetNodeState(false) must come before AddOtherPanel, while AddBtnItem works only on
 * leaves; each quietly ignores the wrong kind of node. SearchBtn walks from branches down to
 * leaves, each leaf filtering its buttons by name and returning a count so that branches with no
 * matches collapse. AddItemClick takes the current assembly node's root model, and AddItemToLib
 * exports it with a screenshot, records it in m_data and adds its button.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using tainicom.TreeViewEx;

namespace ZenlaRia
{
    /// <summary>
    /// LibItem.xaml 的交互逻辑
    /// </summary>
    public partial class LibItem : UserControl
    {
        //是否添加新的物件到装置库
        public static bool BtnState = false;
        //不是叶子节点的情况下，可能存在子节点
        bool is_leaf_node = true;
        /// <summary>
        /// Nesting depth, 0 for a top node; the parent sets it through SetLibItemLevel when it adds
        /// this node.
        /// </summary>
        int m_level = 0;

        /// <summary>
        /// Every button added to a leaf, keyed by record ID; ResetList and the first search rebuild
        /// from this map, not from the panel.
        /// </summary>
        Dictionary<string, MechanismBtn> m_sub_btn;
        //存储原始按钮
        IEnumerable m_ori_btns;
        /// <summary>
        /// BtnState is read only here, so changing it affects only nodes created afterwards.
        /// </summary>
        public LibItem()
        {
            m_sub_btn = new Dictionary<string, MechanismBtn>();
            InitializeComponent();
            if (BtnState)
            {
                add_item.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 清除当前的列表
        /// </summary>
        public void ResetList()
        {
            // Rebuilds a leaf's panel from every stored button, undoing a search filter; a branch
            // only makes itself visible again.
            if (is_leaf_node)
            {
                panel_lib.Children.Clear();
                foreach (var pair in m_sub_btn)
                {
                    AddBtn(pair.Value);
                }
            }
            Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 通过指定的集合更新列表，并且更新当前节点对象的显示状态，如果集合中没有任何
        /// 元素，则会关闭当前结点的显示
        /// </summary>
        /// <param name="list"></param>
        private void UpdateListBy(List<MechanismBtn> list)
        {
            if (is_leaf_node)
            {
                // A leaf with no matches hides itself, and the caller counts zero from it so the
                // parent can hide too; one with matches shows again after an earlier empty search.
                panel_lib.Children.Clear();
                foreach (var btn in list)
                {
                    AddBtn(btn);
                }
                Visibility = list.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        /// <summary>
        /// 从当前列表中搜索目标
        /// </summary>
        /// <param name="SearchText"></param>
        /// <returns>返回当前可用按钮的数量</returns>
        public int SearchBtn(string SearchText)
        {
            //非叶子节点的情况，就直接向下逐层搜索，然后更新自己
            if (m_ori_btns == null)
            {
                // The full button set, empty too, is snapshotted on the first search, so later
                // searches filter from the complete set, not from the last result; buttons added
                // after this snapshot are not searched.
                List<MechanismBtn> btns = new List<MechanismBtn>();
                foreach (var pair in m_sub_btn)
                {
                    btns.Add(pair.Value);
                }
                m_ori_btns = btns;
            }
            //是否是搜索结果
            bool isSearch = true;
            // Null or empty text restores the full list and marks this as no search, so no node
            // collapses.
            if (string.IsNullOrEmpty(SearchText))
            {
                isSearch = false;
                //清空列表要去除查询的树外的按钮
                ResetList();
            }
            
            // A leaf with empty text returns this 0; the count only matters when a search is
            // running.
            int m_item_count = 0;
            if (!is_leaf_node)
            {
                foreach (var item in title_lib.Children)
                {
                    LibItem li = item as LibItem;
                    if (li != null)
                    {
                        // Each child node is searched with the same text and the counts are
                        // summed; with leaf children matching 2 and 0, this branch returns 2 and
                        // stays visible while the second child collapses itself.
                        m_item_count += li.SearchBtn(SearchText);
                    }
                }
                //其下没有节点，并且当前是搜索有结果则阉掉自己
                Visibility = m_item_count == 0 && isSearch ? Visibility.Collapsed : Visibility.Visible;
                return m_item_count;
            }
            else
            {
                //叶子节点的情况下，搜索当前的按钮集合中，如果有匹配的，则需要将原先的集合替换
                if (isSearch)
                {
                    // Case-insensitive substring match on the bound name, taken from the snapshot:
                    // "arm" matches "Robot ARM".
                    var list = m_ori_btns.Cast<MechanismBtn>().Where(item => item.GetBindData().ObjName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0).ToList<MechanismBtn>();
                    UpdateListBy(list);
                    return list.Count;
                }
                return m_item_count;
            }
        }


        private void PedestalTitleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking the title flips the toggle as if the toggle itself had been clicked.
            tg_btn.IsChecked = !tg_btn.IsChecked;
            PanelVisibltyState();
        }

        private void TG_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton obj = (ToggleButton)sender;
            if (obj != null)
            {
                PanelVisibltyState();
            }
        }

        private void PanelVisibltyState()
        {
            if (panel_lib != null)
            {
                // Both the button panel and the child node panel follow the toggle together, so
                // one handler serves leaves and branches.
                panel_lib.Visibility = (bool)tg_btn.IsChecked ? Visibility.Visible : Visibility.Collapsed;
                title_lib.Visibility = (bool)tg_btn.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void SetTitleName(string str)
        {
            title.Content = str;
        }
        /// <summary>
        /// 设置节点状态
        /// </summary>
        /// <param name="state"></param>
        public void SetNodeState(bool state)
        {
            is_leaf_node = state;
        }

        /// <summary>
        /// 向当前模型库面板下添加一个按钮
        /// </summary>
        /// <param name="keyValuePairs"></param>
        public void AddBtnItem(JObject keyValuePairs)
        {
            //非叶子节点的面板无法添加按钮对象
            if (!is_leaf_node)
            {
                return;
            }

            if(keyValuePairs == null)
            {
                return;
            }

            // AddItemToLib removes any earlier button with this ID from the panel before calling
            // here; the map entry is then overwritten.
            string ID = (string)keyValuePairs["ID"];
            MechanismBtn item = new MechanismBtn();
            item.SetInfo(keyValuePairs);
            AddBtn(item);
            m_sub_btn[ID] = item;
        }

        private void AddBtn(MechanismBtn btn)
        {
            if (!is_leaf_node)
            {
                return;
            }
            panel_lib.Children.Add(btn);
        }

        /// <summary>
        /// 在当前的面板下添加新的节点,非叶子节点才会返回有效的参数
        /// </summary>
        /// <param name="panel"></param>
        public LibItem AddOtherPanel(string panel)
        {
            //如果是叶子节点，那么是无法添加其余的面板的
            if (is_leaf_node)
            {
                return null;
            }
            // The new child starts as a leaf; the caller must call SetNodeState(false) on it to
            // nest further nodes.
            LibItem li = new LibItem();
            li.SetTitleName(panel);
            AddOtherPanel(li);
            return li;
        }

        //设置当前的层级
        public void SetLibItemLevel(int level)
        {
            m_level = level;
            if (m_level > 0)
            {
                // Nodes below the top get a shorter header and smaller font; indentation is 20 per
                // level, so level 2 is offset 40.
                height_border.Height = 24;
                title.FontSize = 12;
            }

            offset.Width = 20 * level;
        }
        private void AddOtherPanel(LibItem panel)
        {
            if (is_leaf_node)
            {
                return;
            }
            // The child's depth is always the parent's plus one.
            panel.SetLibItemLevel(m_level + 1);
            title_lib.Children.Add(panel);
        }

        JToken m_data = null;
        public string m_rel_path = "";

        public void SetItemData(JToken data)
        {
            m_data = data;
        }

        /// <summary>
        /// Asks for confirmation, exports the model file, exports its screenshot, records the entry
        /// in m_data, synchronizes the library and adds the button, in that order.
        /// </summary>
        public void AddItemToLib(JObject data)
        {
            //获得当前模型的路径以及名称
            string box_id = (string)data["IDP"];

            string scr_file = (string)data["Name"];
            MessageBoxResult res = MessageBox.Show("是否将模型（ " + scr_file + " ）导入至本地装置库中？", "导出", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            if (res != MessageBoxResult.OK)
            {
                return;
            }
            //普通的装置文件
            string libmodel = m_rel_path + "\\" + box_id + MechanismLibForm.suffix;
            string dest_file = MechanismLibForm.m_root_path + libmodel;

            data["path"] = dest_file;
            // Removing the old button first lets a re-export replace the entry instead of showing
            // it twice.
            if (m_sub_btn.ContainsKey(box_id))
            {
                panel_lib.Children.Remove(m_sub_btn[box_id]);
            }
            // If the export fails, nothing is recorded and no screenshot is taken.
            if (Utility.ExportEntityModel(data))
            {                
                MainWindow.GetInstance().AddLogToBackServer(LoggerLevel.info, "成功导出到装置库", "");
            }
            else
            {
                //导出失败则退出
                return;
            }

            //截图文件
            data["path"] = MechanismLibForm.m_root_model_img_path + "\\" + box_id + MechanismLibForm.img_suffix;

            // The screenshot is named by the same ID that MechanismBtn uses to find its thumbnail;
            // its result is not checked.
            Utility.ExportScreenshot(data);

            JObject n_data = new JObject();

            n_data["Name"] = scr_file;
            n_data["ID"] = box_id;
            n_data["Time"] = DateTime.Now.ToString("yyyy_MM_dd HH:mm:ss");
            n_data["Path"] = libmodel;
            // The entry is keyed by the primitive ID, which also becomes the button's ID in
            // AddBtnItem.
            m_data[box_id] = n_data;
            MechanismLibForm.Instance.SynchronizationData();
            AddBtnItem(n_data);
        }
        //添加加入库文件的操作
        private void AddItemClick(object sender, RoutedEventArgs e)
        {
            //m_data表示的是数据中的对象，是设备库的模型数据
            if (m_data == null)
            {
                // m_data must have been given through SetItemData, and only a leaf accepts new
                // items.
                return;
            }
            if (!is_leaf_node)
            {
                return;
            }
            var node = AssembleTree.CurrentNode;
            if (node == null)
            {
                return;
            }
            // The export always uses the root model of the current selection, not the selected
            // node itself.
            node = node.rootModelNode;
            JObject data = new JObject();
            data["Name"] = node.name_primetive;
            data["IDP"] = node.primitive_id;
            data["ID"] = node.ID;

            AddItemToLib(data);
        }
    }
}
