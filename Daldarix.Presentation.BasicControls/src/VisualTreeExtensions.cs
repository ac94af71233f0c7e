using System.Windows;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// Walks the visual tree up or down from an element.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The nearest visual ancestor of type T, the element itself included; null when there is
        /// none.
        /// </summary>
        public static T GetVisualAncestor<T>(this DependencyObject element) where T : class
        {
            while (element != null)
            {
                if (element is T found)
                {
                    return found;
                }
                element = element is Visual ? VisualTreeHelper.GetParent(element) : null;
            }
            return null;
        }

        /// <summary>
        /// The first visual descendant of type T, breadth first; null when there is none.
        /// </summary>
        public static T GetVisualDescendent<T>(this DependencyObject element) where T : class
        {
            if (!(element is Visual))
            {
                return null;
            }
            var level = new System.Collections.Generic.Queue<DependencyObject>();
            level.Enqueue(element);
            while (level.Count > 0)
            {
                var current = level.Dequeue();
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is T found)
                    {
                        return found;
                    }
                    level.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// Every visual descendant of type T, depth first. The tree is walked anew each time the
        /// result is enumerated.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<T> GetVisualDescendents<T>(this DependencyObject element) where T : class
        {
            if (!(element is Visual))
            {
                yield break;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T found)
                {
                    yield return found;
                }
                foreach (var descendent in child.GetVisualDescendents<T>())
                {
                    yield return descendent;
                }
            }
        }

        /// <summary>
        /// The topmost visual above the element, e.g. a window or a popup's root.
        /// </summary>
        public static DependencyObject GetVisualRoot(DependencyObject element)
        {
            DependencyObject root = element;
            while (root is Visual)
            {
                var parent = VisualTreeHelper.GetParent(root);
                if (parent == null)
                {
                    break;
                }
                root = parent;
            }
            return root;
        }
    }
}
