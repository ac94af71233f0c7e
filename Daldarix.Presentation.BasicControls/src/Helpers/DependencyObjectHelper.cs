/*
 * Finds the elements in a tree whose bindings use a named property path. The public method starts
 * one depth-first walk that shares a result list and a visited set. Each element is tested by
 * BindsTo and then searched through Children, which yields visual children and then logical
 * children.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls.Helpers
{
    /// <summary>
    /// Finds the elements below an element whose bindings read a given data-context property.
    /// </summary>
    public static class DependencyObjectHelper
    {
        /// <summary>
        /// The element and its descendants (visual, else logical) holding a binding, or a
        /// multi-binding part, whose path is the property name.
        /// </summary>
        public static IEnumerable<DependencyObject> GetDependencyObjectsWithBindingToProperty(DependencyObject root, string propertyName)
        {
            var found = new List<DependencyObject>();
            Collect(root, propertyName, found, new HashSet<DependencyObject>());
            return found;
        }

        private static void Collect(DependencyObject element, string propertyName, List<DependencyObject> found, HashSet<DependencyObject> visited)
        {
            // An element can be both a visual and a logical child, so HashSet.Add returning false
            // ends the branch, and the element is neither tested nor reported twice.
            if (element == null || !visited.Add(element))
            {
                return;
            }

            if (BindsTo(element, propertyName))
            {
                found.Add(element);
            }

            foreach (var child in Children(element))
            {
                Collect(child, propertyName, found, visited);
            }
        }

        private static IEnumerable<DependencyObject> Children(DependencyObject element)
        {
            // VisualTreeHelper accepts only Visual and Visual3D, so other dependency objects are
            // searched through the logical tree alone.
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                {
                    yield return VisualTreeHelper.GetChild(element, i);
                }
            }

            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
            {
                yield return child;
            }
        }

        private static bool BindsTo(DependencyObject element, string propertyName)
        {
            // Only local values are checked, so a binding set by a style setter is not seen.
            var values = element.GetLocalValueEnumerator();
            while (values.MoveNext())
            {
                var bindingBase = BindingOperations.GetBindingBase(element, values.Current.Property);
                // A multi-binding matches through any of its plain Binding parts. Otherwise the
                // array holds the binding, or null for an unbound property or another kind of
                // BindingBase, and the null check below skips that null.
                var bindings = bindingBase is MultiBinding multiBinding
                    ? multiBinding.Bindings.OfType<Binding>()
                    : new[] { bindingBase as Binding };
                // The match must be exact, so "Settings.Name" does not match "Name".
                if (bindings.Any(binding => binding?.Path != null && binding.Path.Path == propertyName))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
