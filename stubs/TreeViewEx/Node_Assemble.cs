// Stand-in for the maker's model tree: Node_Assemble (a model and its parts, links, installers,
// workbench and coupled axes) and its view model Assm_MainViewModel.
//
// A model root's children, as AssembleTree builds them: "子元素" (NodeType "SubMdlsParent", the
// parts, NodeType "element"), "装配" ("assemPts", the installers, "installer"), the first link
// ("Axes"), "运动轴" ("shortCut", one node per link in motion) and, for a robot, the workbench
// ("workbench", one "workbenchList" node per bench). A link's children are "关节" ("AxesModels",
// the parts it moves), "运动参数" ("AxesPara") and its child links ("Axes").
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TreeViewEx;

namespace tainicom.TreeViewEx
{
    public class Node_Assemble : BaseExItem
    {
        public Node_Assemble(Assm_MainViewModel viewModel, Node_Assemble rootModel, Node_Assemble parent)
            : base(viewModel, rootModel, parent)
        {
        }

        public class Link
        {
            public enum Method { kTranslate = 0, kRotate = 1 }
            public enum MotionDir { kX = 0, kY = 1, kZ = 2 }

            public ulong link_hash { get; set; }
            public Node_Assemble linkNode { get; set; }
            public Node_Assemble rooAssemb { get; set; }
            public Link parent_link { get; set; }
            public List<Link> ChildrenLink { get; } = new List<Link>();
            // Hash indices of the parts the link moves.
            public List<ulong> motion_parts { get; } = new List<ulong>();
            public JArray trsfSix { get; set; } = new JArray(0, 0, 0, 0, 0, 0);
            public double lower { get; set; }
            public double upper { get; set; }
            public double current_value { get; set; }
            public Method move_method { get; set; }
            public MotionDir model_motion_dir { get; set; }
        }

        public class Installer
        {
            // ID of the model installed here, "" when none.
            public string install_entity_id { get; set; } = "";
            public ulong link_hash { get; set; }
            public JArray trsf_euler { get; set; } = new JArray();

            public bool HasModel() => !string.IsNullOrEmpty(install_entity_id);
        }

        // Two axes moving together: the vice axis follows the main one by ratio.
        public class CoupledPair
        {
            public ulong main_coupling_index;
            public ulong vice_coupling_index;
            public double ratio;
        }

        public Node_Assemble rootModelNode => (Node_Assemble)m_root;
        public string NodeType { get; set; }
        public int m_type { get; set; }
        public int ModelType { get; set; }
        public ulong m_root_hash_index { get; set; }
        public JObject m_root_json { get; set; }
        public string primitive_id { get; set; }
        // The model this model is installed on.
        public Node_Assemble parent_assemble { get; set; }
        public Link LinkAxes { get; set; }
        public Node_Assemble shortcut_link { get; set; }
        public Installer m_installer { get; set; }
        public bool IsHideState { get; set; }

        // Kept on the model root.
        readonly List<Node_Assemble> m_installs = new List<Node_Assemble>();
        readonly Dictionary<ulong, Node_Assemble> m_parts = new Dictionary<ulong, Node_Assemble>();
        readonly List<CoupledPair> m_coupled = new List<CoupledPair>();
        readonly Dictionary<string, int> m_name_map = new Dictionary<string, int>();

        public Node_Assemble GetRootNode() => rootModelNode;

        Node_Assemble RootChild(string type) =>
            rootModelNode.Children.OfType<Node_Assemble>().FirstOrDefault(c => c.NodeType == type);

        public object GetSubMdlParentNode() => RootChild("SubMdlsParent");
        public Node_Assemble GetShortCutRoot() => RootChild("shortCut");
        public Node_Assemble GetSystemBenchNode() => RootChild("workbench");

        IEnumerable<Node_Assemble> LinkNodes() =>
            Walk(rootModelNode.Children).OfType<Node_Assemble>().Where(n => n.NodeType == "Axes");

        // The model's parts by hash index. Parts taken out of the tree stay (so a delete can be
        // undone by putting them back); parts moved to another model or given another hash go.
        public Dictionary<ulong, Node_Assemble> ChildrenData
        {
            get
            {
                var root = rootModelNode;
                foreach (var part in Walk(root.Children).OfType<Node_Assemble>().Where(n => n.NodeType == "element"))
                    root.m_parts[part.m_hash_index] = part;
                var gone = root.m_parts.Where(p => p.Value.m_root != root || p.Value.m_hash_index != p.Key).Select(p => p.Key).ToList();
                foreach (var key in gone)
                    root.m_parts.Remove(key);
                return root.m_parts;
            }
        }

        // Resets the numbering of the names the model gives its new nodes.
        public void InitialNameMap()
        {
            rootModelNode.m_name_map.Clear();
        }

        string NextName(string prefix)
        {
            var map = rootModelNode.m_name_map;
            map.TryGetValue(prefix, out int n);
            map[prefix] = ++n;
            return prefix + "_" + n;
        }

        // Moves a node (with what it holds) under this one, into this node's model.
        public void AddSubMdl(Node_Assemble node)
        {
            node.ParentNode?.Children.Remove(node);
            Children.Add(node);
            foreach (var moved in Walk(new[] { node }).OfType<Node_Assemble>())
                moved.m_root = m_root;
        }

        public void SetEditState(bool state)
        {
            m_edit_state = state;
        }

        // Adds this node to the tree's selection, dropping the old selection first if asked.
        public void AddCurrentNodeToSelect(bool clear_old)
        {
            var selected = m_view_model?.SelectedItems;
            if (selected == null)
                return;
            if (clear_old)
                selected.Clear();
            if (!selected.Contains(this))
                selected.Add(this);
        }

        // Whether the given node's model can be installed on this model: another model, with
        // installers, that is not itself installed (directly or further down) on that model.
        public bool CanAssembleModel(Node_Assemble node)
        {
            var child = node?.rootModelNode;
            var root = rootModelNode;
            var installers = RootChild("assemPts");
            if (child == null || child == root || installers == null || installers.Children.Count == 0)
                return false;
            for (var p = root.parent_assemble; p != null; p = p.rootModelNode.parent_assemble)
            {
                if (p.rootModelNode == child)
                    return false;
            }
            return true;
        }

        #region installers
        // The model's installers, in order. The same list object is returned each time and
        // follows AddEmptyInstallNode, so a list taken earlier sees installers added since.
        public IList<Node_Assemble> GetInstallNodes()
        {
            var root = rootModelNode;
            var now = RootChild("assemPts")?.Children.OfType<Node_Assemble>().ToList() ?? new List<Node_Assemble>();
            if (!root.m_installs.SequenceEqual(now))
            {
                root.m_installs.Clear();
                root.m_installs.AddRange(now);
            }
            return root.m_installs;
        }

        // Appends an empty installer "位置_<index>" with hash index <index>.
        public void AddEmptyInstallNode(int index)
        {
            var group = RootChild("assemPts");
            if (group == null)
                return;
            new Node_Assemble(null, rootModelNode, group)
            {
                Name = "位置_" + index,
                NodeType = "installer",
                m_hash_index = (ulong)index,
                m_installer = new Installer()
            };
            GetInstallNodes();
        }

        // The installer holding the model with this ID, or null.
        public Node_Assemble GetInstallNodeByID(string id)
        {
            return RootChild("assemPts")?.Children.OfType<Node_Assemble>()
                .FirstOrDefault(n => n.m_installer != null && n.m_installer.install_entity_id == id);
        }

        // Empties the installer with this hash index: no model, no installed-model node under it.
        public void ClearChildInstallByIndex(int index)
        {
            var node = RootChild("assemPts")?.Children.OfType<Node_Assemble>().FirstOrDefault(n => n.m_hash_index == (ulong)index);
            if (node == null)
                return;
            if (node.m_installer != null)
                node.m_installer.install_entity_id = "";
            node.Children.Clear();
        }
        #endregion

        #region links
        // Makes this node a link ("Axes") under its parent link (or the model root).
        public void InitialLinkNode()
        {
            var parent_link = (ParentNode as Node_Assemble)?.LinkAxes;
            NodeType = "Axes";
            Name = NextName("Link");
            AllowDrop = true;
            LinkAxes = new Link { linkNode = this, rooAssemb = rootModelNode, parent_link = parent_link };
            parent_link?.ChildrenLink.Add(LinkAxes);
        }

        // Removes a child link of this link; the link's shortcut goes when no child link is left.
        public void RemoveLinkNode(Node_Assemble link_node)
        {
            Children.Remove(link_node);
            LinkAxes?.ChildrenLink.Remove(link_node.LinkAxes);
            if (shortcut_link != null && !Children.OfType<Node_Assemble>().Any(c => c.NodeType == "Axes"))
            {
                shortcut_link.ParentNode?.Children.Remove(shortcut_link);
                shortcut_link = null;
            }
        }

        // This link's place in its chain: 1 for a link on the model root, 2 for its child, ...
        public int GetLinkSize()
        {
            int n = 0;
            for (var link = LinkAxes; link != null; link = link.parent_link)
                n++;
            return n;
        }

        public Link GetLinkNodeByHashID(ulong hash)
        {
            return LinkNodes().Select(n => n.LinkAxes).FirstOrDefault(l => l.link_hash == hash);
        }

        // A link that moves parts.
        public bool IsValideLinkNode()
        {
            return NodeType == "Axes" && Children.Count > 0 && Children[0].Children.Count > 0;
        }

        // Whether the model's links form one chain (no link has two child links).
        public bool IsSingleLink()
        {
            return rootModelNode.Children.OfType<Node_Assemble>().Count(c => c.NodeType == "Axes") <= 1 &&
                   LinkNodes().All(n => n.LinkAxes.ChildrenLink.Count <= 1);
        }
        #endregion

        #region coupled axes (kept on the model root)
        // Couples vice to main; an axis takes part in one pair at most, so older pairs with
        // either axis go.
        public void AddCoupled(ulong main, ulong vice, double ratio)
        {
            var pairs = rootModelNode.m_coupled;
            pairs.RemoveAll(p => p.main_coupling_index == main || p.vice_coupling_index == main ||
                                 p.main_coupling_index == vice || p.vice_coupling_index == vice);
            pairs.Add(new CoupledPair { main_coupling_index = main, vice_coupling_index = vice, ratio = ratio });
        }

        // The pair the axis takes part in, or null.
        public CoupledPair GetPairCoupled(ulong hash)
        {
            return rootModelNode.m_coupled.FirstOrDefault(p => p.main_coupling_index == hash || p.vice_coupling_index == hash);
        }

        public JToken ToCoupledJson()
        {
            var js = new JArray();
            foreach (var p in rootModelNode.m_coupled)
            {
                js.Add(new JObject
                {
                    ["main_coupling_index"] = p.main_coupling_index,
                    ["vice_coupling_index"] = p.vice_coupling_index,
                    ["ratio"] = p.ratio
                });
            }
            return js;
        }

        // Replaces the pairs with those of the JSON ToCoupledJson writes; null leaves them.
        public void LoadCoupledFromJson(JArray js)
        {
            if (js == null)
                return;
            var pairs = rootModelNode.m_coupled;
            pairs.Clear();
            foreach (var p in js)
            {
                pairs.Add(new CoupledPair
                {
                    main_coupling_index = (ulong)p["main_coupling_index"],
                    vice_coupling_index = (ulong)p["vice_coupling_index"],
                    ratio = (double)p["ratio"]
                });
            }
        }
        #endregion

        #region workbench (robots)
        // add: creates the workbench node if missing. Otherwise removes it if it holds no bench.
        // Returns the workbench node (null if there was none to remove).
        public Node_Assemble AddOrDeleteWorkbenchNode(bool add)
        {
            var root = rootModelNode;
            var bench = GetSystemBenchNode();
            if (add && bench == null)
                bench = new Node_Assemble(null, root, root) { Name = "工位", NodeType = "workbench" };
            else if (!add && bench != null && bench.Children.Count == 0)
                root.Children.Remove(bench);
            return bench;
        }

        // Lists the bench model on this robot's workbench.
        public void AddNodeToWorkbench(Node_Assemble bench_model)
        {
            var bench = AddOrDeleteWorkbenchNode(true);
            if (bench.Children.Any(c => c.ID == bench_model.ID))
                return;
            new Node_Assemble(null, rootModelNode, bench) { Name = bench_model.Name, ID = bench_model.ID, NodeType = "workbenchList" };
        }

        public void DeleteNodeFromWorkbench(Node_Assemble entry)
        {
            GetSystemBenchNode()?.DeleteItem(entry);
        }
        #endregion
    }

    public class Assm_MainViewModel : BaseViewModel
    {
        public Assm_MainViewModel(TreeViewEx tree) : base(tree)
        {
        }

        IEnumerable<Node_Assemble> Roots => Children.OfType<Node_Assemble>();

        // The model with this ID.
        public Node_Assemble GetNodeFromID(string id)
        {
            return Roots.FirstOrDefault(n => n.ID == id);
        }

        // The node with this ID inside the given model.
        public Node_Assemble GetNodeFromID(Node_Assemble root, string id)
        {
            return root == null ? null : BaseExItem.Walk(root.Children).OfType<Node_Assemble>().FirstOrDefault(n => n.ID == id);
        }

        // The model with this hash index (m_root_hash_index).
        public Node_Assemble GetNodeFromIndex(ulong index)
        {
            return Roots.FirstOrDefault(n => n.m_root_hash_index == index);
        }

        // The model a layout file refers to by hash index.
        public Node_Assemble GetNodeByTempHashItem(ulong index)
        {
            return GetNodeFromIndex(index);
        }

        public void ExpandAllParent(Node_Assemble node, bool expand)
        {
            for (var p = node?.ParentNode; p != null; p = p.ParentNode)
                p.IsExpandedValue = expand;
        }
    }
}
