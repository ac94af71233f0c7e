using System.Windows;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls.Helpers
{
    /// <summary>
    /// Finds parents and children of an element by type.
    /// </summary>
    public static class TreeHelper
    {
        /// <summary>
        /// The nearest ancestor of type T, following the visual tree and, where it ends, the
        /// logical tree; null when there is none.
        /// </summary>
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            var parent = GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = GetParent(parent);
            }
            return parent as T;
        }

        /// <summary>
        /// The nearest ancestor of type T in the visual tree only; null when there is none.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
        {
            var parent = child is Visual ? VisualTreeHelper.GetParent(child) : null;
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }

        /// <summary>
        /// The first visual descendant of type T, depth first; null when there is none.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = child as T ?? child.FindChild<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Every visual descendant of type T, depth first (GetVisualDescendents).
        /// </summary>
        public static System.Collections.Generic.IEnumerable<T> FindChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            return parent.GetVisualDescendents<T>();
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            var parent = child is Visual ? VisualTreeHelper.GetParent(child) : null;
            return parent ?? LogicalTreeHelper.GetParent(child);
        }
    }
}
