using System;
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls.TreeView
{
    /// <summary>
    /// Tree item that knows its tree (weakly) and its indent; each level below is indented a
    /// fixed step further.
    /// </summary>
    public class ProperTreeViewItem : TreeViewItem
    {
        private const double INDENT_STEP = 12;

        public static readonly DependencyProperty IndentProperty =
            DependencyProperty.Register("Indent", typeof(double), typeof(ProperTreeViewItem), new PropertyMetadata(0.0));

        public ProperTreeViewItem(WeakReference treeView)
        {
            TreeView = treeView;
        }

        /// <summary>
        /// The tree this item belongs to.
        /// </summary>
        public WeakReference TreeView { get; private set; }

        public double Indent
        {
            get { return (double)GetValue(IndentProperty); }
            set { SetValue(IndentProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ProperTreeViewItem(TreeView) { Indent = Indent + INDENT_STEP };
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ProperTreeViewItem;
        }
    }
}
