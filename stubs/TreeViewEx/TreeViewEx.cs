// Stand-in for the maker's multi-select tree control tainicom.TreeViewEx.TreeViewEx and its item
// container: click / Ctrl / Shift selection, drag of the selected nodes and drop onto or between nodes.
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TreeViewEx;

namespace tainicom.TreeViewEx
{
    public class TreeViewEx : ItemsControl
    {
        static TreeViewEx()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeViewEx), new FrameworkPropertyMetadata(typeof(TreeViewEx)));
        }

        internal BaseViewModel m_view_model;
        object m_anchor;          // last item clicked without Shift, start of a Shift range
        object m_pending_single;  // selected item pressed without keys: made the only selection on release
        TreeViewExItem m_pressed; // item under a left press that may start a drag
        bool m_dragging;          // true while this tree drags its nodes: it takes only its own
        Point m_press_point;

        public TreeViewEx()
        {
            AllowDrop = true;
            SelectedItems.CollectionChanged += (s, e) => UpdateSelection(this);
        }

        // The selected data items, in the order they were selected.
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        protected override DependencyObject GetContainerForItemOverride() => new TreeViewExItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeViewExItem;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            Prepare((TreeViewExItem)element, item);
        }

        internal void Prepare(TreeViewExItem container, object item)
        {
            container.m_tree = this;
            container.m_item = item;
            container.IsSelected = SelectedItems.Contains(item);
        }

        void UpdateSelection(ItemsControl parent)
        {
            for (int i = 0; i < parent.Items.Count; i++)
            {
                if (parent.ItemContainerGenerator.ContainerFromIndex(i) is TreeViewExItem container)
                {
                    container.IsSelected = SelectedItems.Contains(container.m_item);
                    UpdateSelection(container);
                }
            }
        }

        void SelectOnly(object item)
        {
            SelectedItems.Clear();
            SelectedItems.Add(item);
        }

        // The item whose header holds the element, or null (the expander, empty space, an item
        // whose name is being edited).
        TreeViewExItem ItemAt(object source)
        {
            var element = source as DependencyObject;
            var container = VisualHelper.TryFindParent<TreeViewExItem>(element);
            if (container == null || (container.m_item as BaseExItem)?.m_edit_state == true)
                return null;
            var expander = container.Template?.FindName("PART_Expander", container) as ToggleButton;
            if (expander != null && VisualHelper.TryFindParent<ToggleButton>(element) == expander)
                return null;
            return container;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            var container = ItemAt(e.OriginalSource);
            if (container == null)
                return;
            var item = container.m_item;
            m_pressed = container;
            m_press_point = e.GetPosition(this);
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                if (!SelectedItems.Remove(item))
                    SelectedItems.Add(item);
                m_anchor = item;
            }
            else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && m_anchor != null)
            {
                SelectRange(m_anchor, item);
            }
            else
            {
                // A press on a selected item keeps the selection, so several items can be dragged.
                if (SelectedItems.Contains(item))
                    m_pending_single = item;
                else
                    SelectOnly(item);
                m_anchor = item;
            }
            // An item press always takes focus, so an open rename box inside the tree loses it.
            Focus();
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonDown(e);
            var container = ItemAt(e.OriginalSource);
            if (container != null && !SelectedItems.Contains(container.m_item))
            {
                SelectOnly(container.m_item);
                m_anchor = container.m_item;
            }
            if (container != null || !IsKeyboardFocusWithin)
                Focus();
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (m_pending_single != null)
                SelectOnly(m_pending_single);
            m_pending_single = null;
            m_pressed = null;
        }

        // Selects the shown items from one item to the other, in the order they appear.
        void SelectRange(object from, object to)
        {
            var shown = new List<object>();
            ShownItems(this, shown);
            int a = shown.IndexOf(from), b = shown.IndexOf(to);
            if (a < 0 || b < 0)
            {
                SelectOnly(to);
                return;
            }
            SelectedItems.Clear();
            for (int i = Math.Min(a, b); i <= Math.Max(a, b); i++)
                SelectedItems.Add(shown[i]);
        }

        void ShownItems(ItemsControl parent, List<object> list)
        {
            for (int i = 0; i < parent.Items.Count; i++)
            {
                list.Add(parent.Items[i]);
                if (parent.ItemContainerGenerator.ContainerFromIndex(i) is TreeViewExItem container && container.IsExpanded)
                    ShownItems(container, list);
            }
        }

        // Moving a press on a draggable selected node drags every draggable selected node, as an
        // IEnumerable<BaseExItem> under the format "Nodes".
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (m_pressed == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            var move = e.GetPosition(this) - m_press_point;
            if (Math.Abs(move.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(move.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            var pressed = m_pressed.m_item;
            m_pressed = null;
            var nodes = SelectedItems.OfType<BaseExItem>().Where(n => n.AllowDrag).ToList();
            if (!nodes.Contains(pressed))
                return;
            m_pending_single = null;
            m_dragging = true;
            DragDrop.DoDragDrop(this, new DataObject("Nodes", nodes), DragDropEffects.Move);
            m_dragging = false;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            e.Effects = DropTarget(e, out _, out _) ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (DropTarget(e, out var node, out int index))
                m_view_model?.RaiseLinkElementChanged(e.Data, node, index);
            e.Handled = true;
        }

        // Near the top or bottom edge of a node whose parent allows inserting, the drop goes
        // between the parent's children (node = parent, index = insert position); elsewhere it
        // goes onto the node if it allows dropping (index = -1). Only nodes dragged from this tree
        // are taken.
        bool DropTarget(DragEventArgs e, out BaseExItem node, out int index)
        {
            node = null;
            index = -1;
            if (!m_dragging || !e.Data.GetDataPresent("Nodes"))
                return false;
            var container = VisualHelper.TryFindParent<TreeViewExItem>(e.OriginalSource as DependencyObject);
            var target = container?.m_item as BaseExItem;
            if (target == null)
                return false;
            var header = container.Template?.FindName("PART_Header", container) as FrameworkElement ?? container;
            double y = e.GetPosition(header).Y, height = header.ActualHeight;
            var parent = target.ParentNode;
            if (parent != null && parent.AllowInsert && (y < height / 4 || y > height * 3 / 4))
            {
                node = parent;
                index = parent.Children.IndexOf(target) + (y > height / 2 ? 1 : 0);
                return true;
            }
            if (target.AllowDrop)
            {
                node = target;
                return true;
            }
            return false;
        }
    }

    public class TreeViewExItem : HeaderedItemsControl
    {
        static TreeViewExItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeViewExItem), new FrameworkPropertyMetadata(typeof(TreeViewExItem)));
        }

        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            nameof(IsExpanded), typeof(bool), typeof(TreeViewExItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(TreeViewExItem), new FrameworkPropertyMetadata(false));

        internal TreeViewEx m_tree;
        internal object m_item;

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        // Set by the tree from its SelectedItems.
        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        protected override DependencyObject GetContainerForItemOverride() => new TreeViewExItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeViewExItem;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            m_tree?.Prepare((TreeViewExItem)element, item);
        }
    }
}
