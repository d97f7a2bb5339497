// Stand-in for the maker's tainicom.TreeViewEx.VisualHelper: walks up and down the visual tree.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace tainicom.TreeViewEx
{
    public static class VisualHelper
    {
        // The element itself or its nearest ancestor of type T, or null.
        public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            for (var node = child; node != null; node = GetParent(node))
            {
                if (node is T found)
                    return found;
            }
            return null;
        }

        // The first descendant of type T (depth first, in child order), or null.
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            foreach (var child in parent.FindVisualChildren<T>())
                return child;
            return null;
        }

        // Every descendant of type T, depth first, in child order.
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null || !(parent is Visual || parent is Visual3D))
                yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    yield return found;
                foreach (var below in child.FindVisualChildren<T>())
                    yield return below;
            }
        }

        // Content elements (a Run in a TextBlock, say) have no visual parent, only a logical one.
        static DependencyObject GetParent(DependencyObject node)
        {
            if (node is Visual || node is Visual3D)
                return VisualTreeHelper.GetParent(node);
            return LogicalTreeHelper.GetParent(node);
        }
    }
}
