// Stand-in for the base of the maker's tree view models: the top-level nodes a TreeViewEx shows,
// its selection, and the event raised when dragged nodes are dropped in the tree.
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace TreeViewEx
{
    public class BaseViewModel
    {
        // The tree shows Children and shares its selection list with the view model.
        public BaseViewModel(tainicom.TreeViewEx.TreeViewEx tree)
        {
            SelectedItems = tree.SelectedItems;
            tree.ItemsSource = Children;
            tree.m_view_model = this;
        }

        public ObservableCollection<BaseExItem> Children { get; } = new ObservableCollection<BaseExItem>();
        public ObservableCollection<object> SelectedItems { get; }

        // Raised on a drop: (dragged data, target node, -1) for a drop onto a node, or
        // (dragged data, parent node, insert index) for a drop between a parent's children.
        public event Action<IDataObject, BaseExItem, int> linkElementChangedAction;

        // Removes every node (and so the selection of them).
        public virtual void ClearModel()
        {
            SelectedItems.Clear();
            Children.Clear();
        }

        internal void RaiseLinkElementChanged(IDataObject data, BaseExItem node, int index)
        {
            linkElementChangedAction?.Invoke(data, node, index);
        }
    }
}
