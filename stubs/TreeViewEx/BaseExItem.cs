// Stand-in for the maker's TreeViewEx.BaseExItem: a tree node with children, a parent, a model root
// and the fields the trees show and look up (name, ID, hash index, expand state, drag/drop rights).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace TreeViewEx
{
    public class BaseExItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        internal BaseViewModel m_view_model;
        // The node at the top of this node's model; a node built without one is its own root.
        protected BaseExItem m_root;
        // Set while the node's name is being edited in place; the tree leaves its clicks alone then.
        internal bool m_edit_state;

        string m_name = "";
        bool m_expanded;

        // A node built with a parent goes into the parent's Children, one without into the view
        // model's Children (a top-level node). A null view model is taken from the parent.
        public BaseExItem(BaseViewModel viewModel, BaseExItem rootModel, BaseExItem parent)
        {
            m_view_model = viewModel ?? parent?.m_view_model;
            m_root = rootModel ?? this;
            Children.CollectionChanged += ChildrenChanged;
            if (parent != null)
                parent.Children.Add(this);
            else
                m_view_model?.Children.Add(this);
        }

        public ObservableCollection<BaseExItem> Children { get; } = new ObservableCollection<BaseExItem>();
        // The node whose Children this node was last added to. Taking a node out of Children keeps
        // it, so a removed node still knows where it was.
        public BaseExItem ParentNode { get; set; }
        // Position in the parent's Children, kept when the node is taken out (its last position).
        public int m_index_in_parent { get; private set; }

        public string ID { get; set; } = "";
        public ulong m_hash_index { get; set; }
        public ulong m_index_same_name { get; set; }
        public string name_primetive { get; set; } = "";
        public bool AllowDrag { get; set; }
        public bool AllowDrop { get; set; }
        public bool AllowInsert { get; set; }

        public string Name
        {
            get => m_name;
            set { m_name = value; OnPropertyChanged(nameof(Name)); }
        }

        // Bound to the item's IsExpanded in the tree.
        public bool IsExpandedValue
        {
            get => m_expanded;
            set { m_expanded = value; OnPropertyChanged(nameof(IsExpandedValue)); }
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        // Removes a child given as the node itself or as its ID.
        public void DeleteItem(object item)
        {
            var child = item as BaseExItem ?? Children.FirstOrDefault(c => c.ID == item as string);
            if (child != null)
                Children.Remove(child);
        }

        // The nearest node below this one with the given hash index, or null.
        public BaseExItem GetModelItemFromChild(ulong hash)
        {
            return Walk(Children).FirstOrDefault(n => n.m_hash_index == hash);
        }

        // The nodes under the given ones, level by level (nearest first).
        internal static IEnumerable<BaseExItem> Walk(IEnumerable<BaseExItem> nodes)
        {
            var queue = new Queue<BaseExItem>(nodes);
            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                yield return node;
                foreach (var child in node.Children)
                    queue.Enqueue(child);
            }
        }

        void ChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (BaseExItem child in e.NewItems)
                    child.ParentNode = this;
            for (int i = 0; i < Children.Count; i++)
                Children[i].m_index_in_parent = i;
        }
    }
}
