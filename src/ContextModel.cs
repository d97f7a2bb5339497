using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TreeViewEx;

namespace ZenlaRia
{
    /// <summary>
    /// The layout tree's view model. Its roots are ContextEntityManager's categories: the
    /// mechanism root with robot, pedestal, bench and tool below it, then workpieces, paths and
    /// others. Models hang under their category; the categories stay when the tree is cleared.
    /// </summary>
    public class ContextModel : BaseViewModel
    {
        /// <summary>
        /// The roots of the two views: "Layout" holds every root, "Path" the path root only.
        /// </summary>
        public Dictionary<string, ObservableCollection<BaseExItem>> m_data = null;

        public ContextModel(tainicom.TreeViewEx.TreeViewEx tree) : base(tree)
        {
        }

        /// <summary>
        /// Every category node: the roots, with the mechanism root (kNone) standing for its
        /// children.
        /// </summary>
        IEnumerable<ModelItem> Categories()
        {
            foreach (ModelItem root in m_data != null ? m_data["Layout"] : Children)
            {
                if (root.entity_type != EntityNodeType.kNone)
                {
                    yield return root;
                    continue;
                }
                foreach (ModelItem category in root.Children)
                {
                    yield return category;
                }
            }
        }

        /// <summary>
        /// The category node of an entity type, or null; unclassified models (kNone) are filed
        /// under the other models.
        /// </summary>
        public ModelItem GetLayoutNode(int type)
        {
            if (type == (int)EntityNodeType.kNone)
            {
                return GetOtherModelNode();
            }
            foreach (var category in Categories())
            {
                if ((int)category.entity_type == type)
                {
                    return category;
                }
            }
            return null;
        }

        public ModelItem GetPathNode()
        {
            return GetLayoutNode((int)EntityNodeType.kPath);
        }

        public ModelItem GetWorkpieceNode()
        {
            return GetLayoutNode((int)EntityNodeType.kWorkpiece);
        }

        public ModelItem GetOtherModelNode()
        {
            return GetLayoutNode((int)EntityNodeType.kOther);
        }

        /// <summary>
        /// The node with the given ID under the category of the type.
        /// </summary>
        public ModelItem GetModelItem(string id, EntityNodeType type)
        {
            return Find(GetLayoutNode((int)type), node => node.ID == id);
        }

        /// <summary>
        /// The node with the hash index under the category of the type (paths are under the path
        /// category), below the node parent_index when that is not 0.
        /// </summary>
        public ModelItem GetModelItemFromIndex(ulong index, EntityNodeType type, ulong parent_index)
        {
            BaseExItem parent = GetLayoutNode((int)type) ?? GetPathNode();
            if (parent_index != 0)
            {
                parent = parent.GetModelItemFromChild(parent_index);
            }
            return parent?.GetModelItemFromChild(index) as ModelItem;
        }

        /// <summary>
        /// Puts the node at the index among its parent's children, taking it out first if it is
        /// still there.
        /// </summary>
        public void MoveItemToAnotherItem(int index, object item)
        {
            var node = (BaseExItem)item;
            var children = node.ParentNode.Children;
            children.Remove(node);
            children.Insert(Math.Min(Math.Max(index, 0), children.Count), node);
        }

        /// <summary>
        /// Removes every model, keeping the categories.
        /// </summary>
        public override void ClearModel()
        {
            ClearLayoutModel();
            GetPathNode()?.Children.Clear();
        }

        /// <summary>
        /// Removes the models of every category but the paths.
        /// </summary>
        public void ClearLayoutModel()
        {
            SelectedItems.Clear();
            foreach (var category in Categories())
            {
                if (category.entity_type != EntityNodeType.kPath)
                {
                    category.Children.Clear();
                }
            }
        }

        static ModelItem Find(BaseExItem parent, Func<BaseExItem, bool> match)
        {
            if (parent == null) return null;
            foreach (var child in parent.Children)
            {
                if (match(child)) return child as ModelItem;
                var found = Find(child, match);
                if (found != null) return found;
            }
            return null;
        }
    }
}
