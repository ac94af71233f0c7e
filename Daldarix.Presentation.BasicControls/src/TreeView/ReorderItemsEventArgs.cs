using System.Collections;
using System.Windows;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;

namespace Daldarix.Presentation.BasicControls.TreeView
{
    /// <summary>
    /// The items dropped in a tree, the node they were dropped on and where relative to it.
    /// </summary>
    public class ReorderItemsEventArgs : RoutedEventArgs
    {
        public ReorderItemsEventArgs(RoutedEvent routedEvent, IList items, ReorderType reorderType, IBaseDataModelViewModel dropTarget)
            : base(routedEvent)
        {
            Items = items;
            ReorderType = reorderType;
            DropTarget = dropTarget;
        }

        public IList Items { get; private set; }

        public ReorderType ReorderType { get; private set; }

        /// <summary>
        /// A handler may move the drop to another node, e.g. the target's parent.
        /// </summary>
        public IBaseDataModelViewModel DropTarget { get; set; }
    }
}
