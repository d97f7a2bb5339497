/*
 * Edits a JSON scene description through a tree view and a rich text box, and keeps that
 * description in two files on disk. UpdateContextDataFromLocal reads the scene file, merges in
 * entries from the user file, and builds one tree of Node_Context items for each top-level key of
 * m_json_context. Selecting or double-clicking a leaf shows its JSON in the text box. Saving with
 * Ctrl+S, deleting, importing or adding a record writes the changed record back into its parent,
 * into the root model's JSON and into m_json_context, and then SaveContextData rewrites both
 * files. InitialText must run before any text-box handler, because those handlers use m_RichText
 * and m_TextContent.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using tainicom.TreeViewEx;
using static System.Net.Mime.MediaTypeNames;

namespace ZenlaRia
{
  public partial class TContextManager : UserControl, IBaseForm
  {
        //同步 路径
        public static string m_contextPath = "D:\\fsdata\\BCDigitalTwin\\config\\context.json";

        //数字孪生客户端动态更新
        public static string m_context_own_Path = "D:\\fsdata\\BCDigitalTwin\\config\\context_user.json";
        /// <summary>
        /// Replaces the "$(rootDir)" token in record paths, so "$(rootDir)/a.fbx" becomes
        /// "D:/fsdata/BCDigitalTwin/a.fbx".
        /// </summary>
        public static string m_root_dir_name = "D:/fsdata/BCDigitalTwin";
        /// <summary>
        /// The whole scene, whose top-level keys are the root model names. Every edit writes the
        /// root node's jsData back under that root's name before saving.
        /// </summary>
        public JToken m_json_context;
        /// <summary>
        /// Text snapshots for undo and redo; m_stackIndex points at the entry currently shown.
        /// </summary>
        public List<string> m_contextData;

    private ContextMenu contextMenu = null;//菜单实现的对象

    #region 高亮操作
    /// <summary>
    /// Ranges found by ChangeColor; currNumber indexes the highlighted one.
    /// </summary>
    private List<TextRange> m_TextList;

    public RichTextBox m_RichText { get; set; }
    /// <summary>
    /// Spans the whole document, so setting its Text replaces everything shown in the box.
    /// </summary>
    public TextRange m_TextContent { get; set; }
    public int m_stackIndex = 0;

    public object header = "场景文件";
    #endregion

    private Context_MainViewModel viewModel = null;
    private Node_Context CurrentNode = null;

    public TContextManager()
    {
      InitializeComponent();
      InitMouseMenu();
      // The view model wraps the tree view, and the loading, lookup and selection code all go
      // through it.
      viewModel = new Context_MainViewModel(context_manager_treeView);
    }
    public void InitializeParam(JObject data)
    {
    }

    public bool UpdateParam(string aname)
    {
      return true;
    }

    public void MouseRelease(ButtonData data)
    {
        
    }

    public void InitialAllState()
    {
    }

    public void InitialText()
    {
      RichTextBox richText = new RichTextBox();
      richText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF7F2F2"));
      richText.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF323232"));
      richText.VerticalAlignment = VerticalAlignment.Stretch;
      richText.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
      m_RichText = richText;
      m_RichText.Document.LineHeight = 1;
      m_RichText.SpellCheck.IsEnabled = true;
      m_RichText.FontFamily = new FontFamily("Courier New");
      // m_TextContent covers the whole document, which is why undo, redo and node display can
      // replace the text through it.
      this.m_TextContent = new TextRange(m_RichText.Document.ContentStart, m_RichText.Document.ContentEnd);
      this.m_contextData = new List<string>();
      // Loading runs after m_TextContent exists, because UpdateContextDataFromLocal clears it.
      UpdateContextDataFromLocal();
      // The text handlers expect m_RichText to sit in a Grid inside a TabItem, since they change
      // that tab's header.
      RichTextBoxEvent();
    }
    /// <summary>
    /// 初始鼠标右键菜单
    /// </summary>
    public void InitMouseMenu()
    {
      this.contextMenu = new ContextMenu();//创建菜单对象
      MenuItem importModelItem = new MenuItem() { Header="导入模型"};
      MenuItem deleteItem =new MenuItem() { Header = "删除"};  

      importModelItem.Click += new RoutedEventHandler(ImportModel_Click);//菜单响应函数
      deleteItem.Click += new RoutedEventHandler(DeleteItem_Click);//菜单响应函数
     
      this.contextMenu.Items.Add(importModelItem);
      this.contextMenu.Items.Add(deleteItem);//添加删除菜单
    }
    public static string CreateNewUUID()
    {
      // Default GUID format inside braces, 38 characters in all.
      return "{" + Guid.NewGuid().ToString() + "}";
    }
    /// <summary>
    /// 导入模型实现
    /// </summary>
    private async void ImportModel_Click(object sender, RoutedEventArgs e)
    {
        // Acts only on a leaf that has JSON content. The record is shown first, then the model
        // file is loaded, and only after loading finishes is the main window asked to synchronise.
        if (CurrentNode != null && CurrentNode.Children.Count == 0 && CurrentNode.jsData.HasValues)
        {
            this.DisItemContextPara(CurrentNode);
            await LoadAction(CurrentNode);
            MainWindow.GetInstance().SynchronContext();
        }
    }

    /// <summary>
    /// Reads the model file the record names into the scene.
    /// </summary>
    private async Task LoadAction(Node_Context node)
    {
        // A record without a "path" key has no model file, so nothing is loaded.
        if (node.jsData["path"] == null)
        {
            return;
        }
        string filePath = node.jsData["path"].ToString().Replace("$(rootDir)", m_root_dir_name);
        await Utility.LoadModelFromLocal(filePath);
    }

    /// <summary>
    /// 删除模型
    /// </summary> 
    private void DeleteItem_Click(object sender, RoutedEventArgs e)
    {
        //只能删除最底层的 没有chlid 的节点
        if (CurrentNode.Children.Count == 0)
        {
            // Deletion is limited to leaf nodes, and it only proceeds once the user confirms with
            // OK.
            MessageBoxResult result = MessageBox.Show("是否删除当前节点", "文件", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            if (MessageBoxResult.OK != result)
            {
                return;
            }
            // The key is removed from the root model's JSON, not from the immediate parent's. For
            // a Workbench root the records live under its "Entity" object.
            JObject js = (JObject)CurrentNode.rootModelNode.jsData;
            if (CurrentNode.rootModelNode.ID == "Workbench")
            {
                js = (JObject)js["Entity"];
            }
            // The record's key is the name of the JProperty that owns jsData.
            js.Remove(((JProperty)CurrentNode.jsData.Parent).Name);
            // The edited root is stored back into the scene before the tree node is dropped and
            // the files are rewritten.
            m_json_context[CurrentNode.rootModelNode.name] = CurrentNode.rootModelNode.jsData;
            CurrentNode.parentNode.Children.Remove(CurrentNode);
            CurrentNode = null;
            m_TextContent.Text = "";
            SaveContextData();
        }
    }

    /// <summary>
    /// 将文本框绑定的值转为到内存
    /// </summary>
    /// <returns></returns>
    private string ConvertRichTextBoxContentsToString()
    {
      TextRange textRange = new TextRange(m_RichText.Document.ContentStart, m_RichText.Document.ContentEnd);
      return textRange.Text;
    }
    private void RichTextBoxEvent()
    {
      m_RichText.TextChanged += M_RichText_TextChanged;
      m_RichText.KeyDown += M_RichText_KeyDown;
    }
    public static bool IsJsonString(string a_str, out JObject a_out_json)
    {
      // The out value is an empty JObject on every false return, so callers never get an unset
      // object.
      a_out_json = new JObject();
      if (a_str.Length == 0)
      {
        return false;
      }
      try
      {
        a_out_json = JObject.Parse(a_str);
      }
      catch (Exception e)
      {
        // Parse errors are logged and reported as false rather than thrown.
        LogListViewer.LogTryExceptionMessage(e);
        return false;
      }
      return true;
    }

    /// <summary>
    /// 保存快捷键
    /// </summary> 
    private void M_RichText_KeyDown(object sender, KeyEventArgs e)
    {
      // Ctrl+S with either Ctrl key. Text that does not parse as a JSON object is ignored without
      // saving.
      if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
      {
        if (e.Key == Key.S)
        {
          string content = ConvertRichTextBoxContentsToString();
          if(UpdateText(content))
          {
                SaveContextData();
                MessageBox.Show("导出成功", "导出场景", MessageBoxButton.OK);
          }
        }
      }
    }
    /// <summary>
    /// 更细文本框内容
    /// </summary>
   private bool UpdateText(string a_content)
    {
      JObject newJ;
      if(!IsJsonString(a_content,out newJ))
      {
        return false;
      }
      // The text replaces the selected node's JSON and is written into its parent under the node's
      // ID. For a Workbench root it is also written into "Entity", and then the root is stored in
      // m_json_context.
      if (newJ != null)
        {
          if (CurrentNode == null)
          {
            return false;
          }
          Node_Context node = CurrentNode;
          node.jsData = newJ;
          node.parentNode.jsData[node.ID] = node.jsData;
          if (node.rootModelNode.ID == "Workbench")
          {
            node.rootModelNode.jsData["Entity"][node.ID] = node.jsData;
          }
          this.m_json_context[node.rootModelNode.name] = node.rootModelNode.jsData;
          ((m_RichText.Parent as Grid).Parent as TabItem).Header = "场景文件";
          return true;
        }
        return false;
    }
    private void M_RichText_TextChanged(object sender, TextChangedEventArgs e)
    {
      ((m_RichText.Parent as Grid).Parent as TabItem).Header = "场景文件*";
    }
    /// <summary>
    ///  添加 场景文件  orignal mode
    /// </summary>
    /// <param name="aJobj"></param>
    public void AddContextData(string aJobj)
    {
      // Example: with 5 entries and m_stackIndex 2, entries 3 and 4 are removed, the new one
      // becomes index 3, and m_stackIndex becomes 3.
      this.m_TextContent.Text = aJobj;
      // Adding after an undo drops the redo entries after m_stackIndex; the current entry stays.
      if (this.m_stackIndex < this.m_contextData.Count - 1)
      {
        this.m_contextData.RemoveRange(this.m_stackIndex + 1, this.m_contextData.Count - this.m_stackIndex - 1);
      }
      // The trim happens before the add, so the history never holds more than six entries.
      if (this.m_contextData.Count > 5)
      {
        this.m_contextData.RemoveAt(0);
      }
      this.m_contextData.Add(aJobj);
      this.m_stackIndex = this.m_contextData.Count - 1;
    }
    /// <summary>
    ///  更新本地场景数据
    /// </summary>
    public  void UpdateContextDataFromLocal()
    {
      string localdata = "";
      // Without the scene file nothing is cleared or loaded, and the current tree and text stay as
      // they are.
      if (File.Exists(m_contextPath))
      {
        localdata = File.ReadAllText(m_contextPath);  
      }
      else
      {
        return;
      }
      m_TextContent.Text = "";
      // The text and tree are cleared before parsing, so a parse failure below leaves them empty.
      viewModel.ClearModel();
      Dictionary<string, JProperty> curr_own_dict = new Dictionary<string, JProperty>();
      try
      {
        JToken context_own = null;
        if (File.Exists(m_context_own_Path))
        {
          string own_content = File.ReadAllText(m_context_own_Path);
          // Each top-level property of the user file is indexed by name, so it can be paired with
          // the same root name in the scene file.
          context_own = Proxyer.ParseFromString(own_content);
          if (context_own != null)
          {
            foreach (var item in context_own.Children())
            {
              JProperty ib = item.ToObject<JProperty>();
              curr_own_dict.Add(ib.Name, ib);
            }
          }

        }

          if (localdata.Length > 0)
          {
              m_json_context = JObject.Parse(localdata);
          }
          else
          {

          // With an empty scene file the user file becomes the scene; if that file is missing too,
          // there is nothing to load.
          m_json_context = context_own;
          }

      }
      catch (Exception e)
      {
        // A failure in reading or parsing either file is logged, and nothing is built or saved.
        LogListViewer.LogTryExceptionMessage(e);
        return;
      }
      if (m_json_context == null) return;
      foreach (var item in m_json_context.Children())
      {
        JProperty ib = item.ToObject<JProperty>();
        // Root nodes have no root or parent node; their display name and ID are both the top-level
        // key.
        Node_Context node = new Node_Context(viewModel, null, null) {name = ib.Name.ToString() , jsData = ib.Value,ID =ib.Name.ToString()};//设置显示的name为Name属性 
        // A top-level name the user file lacks, or an empty user file, passes null so no merge
        // happens.
        IterateEveryNode(node, node, ib.Value, curr_own_dict.TryGetValue(ib.Name, out JProperty own) ? own.Value : null);
      }
      // Saving writes the merged scene to both files, so the user file then matches the scene
      // file.
      SaveContextData();
    }
    void DeleteNode(String name,  List<JProperty> list)
    {
        // Removes every entry with that name. The j-- step re-checks the slot that the next entry
        // moved into.
        for (int j = 0; j < list.Count; j++)
        {
            if (list[j].Name == name)
            {
                list.Remove(list[j]); j--;
            }
        }
    }
    void IterateEveryNode(Node_Context aRootModel, Node_Context aParent, JToken aJon, JToken new_jon)
    {
      // An object that has a "name" key is a leaf record, so it gets no child nodes.
      if (aJon.HasValues && aJon["name"] != null)
      {
        //添加resouce 节点 资源库节点
              
      }
      else
      {
                // order_jproper holds the user-file children of this level. Entries that the scene
                // also has are removed as they are matched, so only those the scene lacks remain.
                List<JProperty> order_jproper = new List<JProperty>();
              
                if (new_jon != null)
                {
                    foreach (var item in new_jon.Children())
                    {
                        JProperty ib = item.ToObject<JProperty>();
                        if (ib.Value.HasValues)
                        {
                            if (ib.Name == "PositionerType")
                            {
                                continue;
                            }
                        }
                        order_jproper.Add(ib);
                    }
                }
        int i = 0;
        bool hasName = false;
        foreach (var item in aJon.Children())
        {
          JProperty ib = item.ToObject<JProperty>();
          // Plain values such as strings and numbers become no tree node; object-valued
          // "PositionerType" entries are skipped.
          if (ib.Value.HasValues)
          {
              // 如果为正交参数，会被过滤
              if (ib.Name == "PositionerType")
              {
                  continue;
              }
            if(ib.Value["path"]!=null)
            {
              string filePath = (ib.Value["path"]).ToString();
              filePath = filePath.Replace("$(rootDir)", m_root_dir_name);
                        // A record whose model file is missing is dropped from the tree and from
                        // the pending user entries.
                        if (!File.Exists(filePath))
                        {
                            DeleteNode(ib.Name.ToString(), order_jproper);
                            continue;
                        }
                    }
                    Node_Context node;
            // A child with "name" is a record and shows that name. Any other child is a group node
            // named by its key.
            if(ib.Value["name"] != null)
            {
                            hasName = true;
                            node = new Node_Context(viewModel, aRootModel, aParent) { name = ((JValue)ib.Value["name"]).ToString(), ID= ib.Name.ToString() };
                            DeleteNode(ib.Name.ToString(), order_jproper);
                        }
            else
            {
              node = new Node_Context(viewModel, aRootModel, aParent) { name = ib.Name.ToString(), ID = ib.Name.ToString() };
            }
            node.jsData = ib.Value;
                    // Recursion happens only until the first named child is seen. Group children
                    // are then paired with user entries by position, not by key, through the
                    // counter i.
                    if (!hasName)
                        IterateEveryNode(aRootModel, node, ib.Value,( order_jproper.Count > i ? order_jproper[i++].Value :null));
          }
        }
                // Runs only at a level that had at least one named record. Each user-only record
                // whose file exists, or which has no path, is added to the tree and copied into
                // the parent's JSON.
                if (hasName && order_jproper.Count > 0)
                {
                    for (int j = 0; j < order_jproper.Count; j++)
                    {
                        JProperty ib = order_jproper[j];

                            if (ib.Value["path"] != null)
                            {
                                string filePath = ((JValue)ib.Value["path"]).ToString();
                                filePath = filePath.Replace("$(rootDir)", m_root_dir_name);
                                if (!File.Exists(filePath))
                                {
                                    continue;
                                }
                            }
                            Node_Context node = new Node_Context(viewModel, aRootModel, aParent) { name = ((JValue)ib.Value["name"]).ToString(), ID = ib.Name.ToString(), jsData = ib.Value };//设置显示的name为Name属性} 

                            aParent.jsData[ib.Name.ToString()] =ib.Value;
                            if (node.rootModelNode.ID == "Workbench")
                            {
                              node.rootModelNode.jsData["Entity"][node.ID] = node.jsData;
                            }
                    }
                    // Stores the changed root back into the scene, so the added records are saved
                    // too.
                    m_json_context[aRootModel.name] = aRootModel.jsData;
                }
           }
        }

    /// <summary>
    /// 保存场景文件到本地
    /// </summary>
    public void SaveContextData()
    {
      if (m_json_context != null)
      {
        // Both files are overwritten with the same content, and nothing is written when no scene
        // is loaded.
        StreamWriter fp = new StreamWriter(m_contextPath, false);
        fp.Write(m_json_context.ToString());
        fp.Close();
        fp = new StreamWriter(m_context_own_Path, false);
        fp.Write(m_json_context.ToString());
        fp.Close();
      }
    }
    /// <summary>
    /// 将场景清空
    /// </summary>
    public void ClearContext()
    {
      // Adds an empty entry to the history, which also clears the text box.
      AddContextData("");
    }
    /// <summary>
    /// 更新场景数据
    /// </summary>
    public void AddContextContent(JObject aJob)
    {
        if (m_json_context != null)
      {//访问json
        // aJob carries TYPE, ID and NAME, and holds the record itself under the key given by ID.
        // The parent node is looked up by TYPE; Workbench records go under the "Entity" node.
        string type = aJob["TYPE"].ToString();
        string id = aJob["ID"].ToString();
        string name = aJob["NAME"].ToString();
        Node_Context node = viewModel.GetNodeFromName(type);
        if (type.Equals("Workbench"))
        {
          node = viewModel.GetNodeFromName("Entity");
        }
        // A node with the same display name is replaced. If the parent reports a key for that
        // name, the old record's model file is deleted and its key removed from the parent JSON.
        Node_Context oldNode = viewModel.GetNodeFromName(name);
        string key = "";
        //首先查找是否有同名节点
        if (oldNode != null)
        {
          oldNode.parentNode.Children.Remove(oldNode);
          key = node.GetKeyFromName(name);
          if (key.Length != 0)
          {
            string filePath = ((JValue)oldNode.jsData["path"]).ToString();
            filePath = filePath.Replace("$(rootDir)", m_root_dir_name);
            File.Delete(filePath);
            ((JObject)node.jsData).Remove(key);
          }
        }
        // The record gets its display name before it becomes the new node's jsData.
        aJob[id]["name"] = name;
        oldNode = new Node_Context(viewModel, node.rootModelNode, node) {name = name , ID =id ,jsData = aJob[id]};//设置显示的name为Name属性 
        oldNode.ID = id;
        node.jsData[id] = oldNode.jsData;
        //首先查找Entity 有没有相同的ID   
        if (oldNode.rootModelNode.ID == "Workbench")
        {
          // For a Workbench root, the old key is also removed from "Entity" before the new record
          // is added there.
          if (key.Length != 0)
          {
            ((JObject)oldNode.rootModelNode.jsData["Entity"]).Remove(key);
          }
          oldNode.rootModelNode.jsData["Entity"][oldNode.ID] = oldNode.jsData;
        }
        m_json_context[oldNode.rootModelNode.name] = oldNode.rootModelNode.jsData;
        // The new node becomes the only selection, and its JSON is shown in the text box.
        viewModel.SelectedItems.Clear();
        viewModel.SelectedItems.Add(oldNode);
        DisItemContextPara(oldNode);
        SaveContextData();
      }
    }

    public void SetBackGround(Brush l, TextRange textRange)
    {
      //当前关键字背景色替换
      textRange.ApplyPropertyValue(TextElement.BackgroundProperty, l);
      // Whatever the brush passed in, the foreground becomes SelectedKeyFontColor.
      textRange.ApplyPropertyValue(TextElement.ForegroundProperty, SelectedKeyFontColor);
    }
    Brush DefaultBackGroundColor = Brushes.Transparent;
    Brush KeyFontColor = Brushes.Gray;
    Brush SelectedKeyFontColor = Brushes.Orange;
    Brush DefaultFontColor = Brushes.Transparent;
    Brush SelectedKeyBackGroundColor = Brushes.Red;

    public void ReSetBackGround(TextRange textRange, bool isCurrKeyWord)
    {
      //重置字体背景为透明
      textRange.ApplyPropertyValue(TextElement.BackgroundProperty, DefaultBackGroundColor);
      // A range that stays a keyword match goes gray; otherwise the foreground becomes
      // transparent.
      if (isCurrKeyWord)
      {
        textRange.ApplyPropertyValue(TextElement.ForegroundProperty, KeyFontColor);
      }
      else
      {
        textRange.ApplyPropertyValue(TextElement.ForegroundProperty, DefaultFontColor);
      }
    }

    private int currNumber = 0;
    public void SetUpBackGround()
    {
      // Steps back with wraparound. With 3 ranges and currNumber 0, the index becomes 2.
      if (m_TextList != null && m_TextList.Count > 0)
      {
        ReSetBackGround(m_TextList[currNumber], true);

        //循环逻辑
        currNumber--;
        if (currNumber < 0)
        {
          currNumber = m_TextList.Count - 1;
        }
        SetBackGround(SelectedKeyBackGroundColor, m_TextList[currNumber]);
      }
    }
    public void SetDownBackGround()
    {
      //循环逻辑
      if (m_TextList != null && m_TextList.Count > 0)
      {
        // Steps forward with wraparound. With 3 ranges and currNumber 2, the index becomes 0.
        ReSetBackGround(m_TextList[currNumber], true);

        currNumber++;
        if (currNumber >= m_TextList.Count)
        {
          currNumber = 0;
        }
        SetBackGround(SelectedKeyBackGroundColor, m_TextList[currNumber]);
      }
    }
    private TextPointer selecta(Brush l, RichTextBox richTextBox, int selectLength, TextPointer tpStart, TextPointer tpEnd)
    {
      // The range is applied through the box's own Selection, so the caret and selection move to
      // the match.
      TextRange textRange = richTextBox.Selection;
      textRange.Select(tpStart, tpEnd);
      textRange.ApplyPropertyValue(TextElement.ForegroundProperty, l);
      return tpEnd.GetNextContextPosition(LogicalDirection.Forward);
    }
    /// <summary>
    /// 清除所有背景色
    /// </summary> 
    private void ReSetBackGroundAll()
    {
      if (m_TextList != null)
      {
        foreach (TextRange tx in m_TextList)
        {
          ReSetBackGround(tx, false);
        }
      }
    }

    /// <summary>
    /// 匹配关键字
    /// </summary>
    /// <param name="l"></param>
    /// <param name="keyword"></param>
    private List<TextRange> ChangeColor(Brush l, string keyword)
    {
      m_TextList = new List<TextRange>();

      // Scans the text runs from the start of the document. The loop stops at the first run
      // containing the keyword, so the list holds at most one range.
      for (TextPointer currentPointer = m_RichText.Document.ContentStart; currentPointer != null; currentPointer = currentPointer.GetNextContextPosition(LogicalDirection.Forward))
      {
        if (currentPointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
        {
            string text = currentPointer.GetTextInRun(LogicalDirection.Forward);

                int indexInRun = 0;
                indexInRun = text.IndexOf(keyword,0);
                if (indexInRun != -1) {

            TextPointer selectionStart = currentPointer.GetPositionAtOffset(indexInRun);
            TextPointer selectionEnd = selectionStart.GetPositionAtOffset(keyword.Length);
            m_TextList.Add(new TextRange(selectionStart, selectionEnd));
            currentPointer = selecta(l, m_RichText, keyword.Length, selectionStart, selectionEnd);


            var startRect = m_RichText.Selection.Start.GetCharacterRect(LogicalDirection.Forward);
            var rect = selectionStart.GetCharacterRect(LogicalDirection.Backward);
            // Scrolls the box so that the start of the match is in view.
            m_RichText.ScrollToVerticalOffset(rect.Top);
            break;
          }
        }
      }
      // The first range is highlighted and becomes the current one for SetUpBackGround and
      // SetDownBackGround.
      if (m_TextList != null && m_TextList.Count > 0)
      {
        currNumber = 0;
        SetBackGround(this.SelectedKeyBackGroundColor, m_TextList[currNumber]);

      }
      return m_TextList;
    }

    public void UndoEvent()
    {
      // Undo stops at the oldest entry and redo at the newest; moving only changes the shown text
      // and never the list.
      if (this.m_stackIndex != 0)
      {
        this.m_stackIndex--;
        this.m_TextContent.Text = this.m_contextData[this.m_stackIndex];
      }
    }
    /// <summary>
    /// 重做
    /// </summary>
    public void RedoEvent()
    {
      if (this.m_stackIndex < this.m_contextData.Count - 1)
      {
        this.m_stackIndex++;
        this.m_TextContent.Text = this.m_contextData[this.m_stackIndex];
      }
    }

    public override void OnApplyTemplate()
    {
      this.context_manager_treeView.OnApplyTemplate();
      // The mouse handlers are attached while the tree is loaded and detached on unload. Removing
      // with a new delegate works because delegates compare by target and method.
      this.context_manager_treeView.Loaded += new RoutedEventHandler(OnLoaded);
      this.context_manager_treeView.Unloaded += new RoutedEventHandler(OnUnLoaded);
      base.ApplyTemplate();
    }
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.context_manager_treeView.MouseUp += new MouseButtonEventHandler(this.OnMouseUp);
      this.context_manager_treeView.MouseDoubleClick += new MouseButtonEventHandler(this.OnMouseDoubleClick);
    }
    private void OnUnLoaded(object sender, RoutedEventArgs e)
    {
      this.context_manager_treeView.MouseUp -= new MouseButtonEventHandler(this.OnMouseUp);
      this.context_manager_treeView.MouseDoubleClick -= new MouseButtonEventHandler(this.OnMouseDoubleClick);
    }

    private void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
      base.OnMouseUp(e);
      this.OnSelectItem();

      // The menu opens only on a right-click with exactly one item selected.
      if (e.ChangedButton == MouseButton.Right)
      {
        if (context_manager_treeView.SelectedItems.Count == 1)
        {
          contextMenu.IsOpen = true;
        }
      }

    }
    internal void OnSelectItem()
    {
      ObservableCollection<Node_Context> currendNodes = new ObservableCollection<Node_Context>();
      for (int i = 0; i < this.context_manager_treeView.SelectedItems.Count; i++)
      {
        // CurrentNode ends up as the first selected item; an empty selection keeps the previous
        // one.
        currendNodes.Add(this.context_manager_treeView.SelectedItems[0] as Node_Context);
      }
      if (currendNodes.Count > 0)
      {
        CurrentNode = currendNodes[0];
      }
    }
    private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      ObservableCollection<Node_Context> currendNodes = new ObservableCollection<Node_Context>();
      for (int i = 0; i < this.context_manager_treeView.SelectedItems.Count; i++)
      {
        currendNodes.Add(this.context_manager_treeView.SelectedItems[0] as Node_Context);
      }
      // A double-click shows a node only when exactly one item is selected.
      if (currendNodes.Count != 1)
      {
        return;
      }
      CurrentNode = currendNodes[0];
      DisItemContextPara(CurrentNode);
    }
    /// <summary>
    /// 重置展示文本
    /// </summary>
    /// <param name="aNode"></param>
    private void DisItemContextPara(Node_Context aNode)
    {
      // Group nodes leave the text and CurrentNode unchanged; only leaves are shown and become
      // current.
      if (aNode.Children.Count == 0)
      {
        FlowDocument document = m_RichText.Document;
        document.Blocks.Clear();
        m_TextContent.Text = aNode.jsData.ToString();
        CurrentNode = aNode;
      }

    }
  }
}
