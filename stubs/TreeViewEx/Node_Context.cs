// Stand-in for the maker's scene-file tree: Node_Context (a node of the scene JSON, shown by its
// name) and its view model Context_MainViewModel.
using System.Linq;
using Newtonsoft.Json.Linq;
using TreeViewEx;

namespace tainicom.TreeViewEx
{
    public class Node_Context : BaseExItem
    {
        public Node_Context(Context_MainViewModel viewModel, Node_Context rootModel, Node_Context parent)
            : base(viewModel, rootModel, parent)
        {
        }

        // The name the tree shows.
        public string name
        {
            get => Name;
            set => Name = value;
        }

        public JToken jsData { get; set; }
        public Node_Context parentNode => ParentNode as Node_Context;
        public Node_Context rootModelNode => (Node_Context)m_root;

        // The key in this node's JSON of the record whose "name" is the given one, or "".
        public string GetKeyFromName(string record_name)
        {
            if (jsData is JObject js)
            {
                foreach (var p in js.Properties())
                {
                    if (p.Value is JObject record && record["name"]?.ToString() == record_name)
                        return p.Name;
                }
            }
            return "";
        }
    }

    public class Context_MainViewModel : BaseViewModel
    {
        public Context_MainViewModel(TreeViewEx tree) : base(tree)
        {
        }

        // The nearest node (top level first) with the given name, or null.
        public Node_Context GetNodeFromName(string node_name)
        {
            return BaseExItem.Walk(Children).OfType<Node_Context>().FirstOrDefault(n => n.name == node_name);
        }
    }
}
