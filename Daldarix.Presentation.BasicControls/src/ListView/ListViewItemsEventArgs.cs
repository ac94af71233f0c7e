using System.Collections;
using System.Windows;

namespace Daldarix.Presentation.BasicControls.ListView
{
    /// <summary>
    /// The items a list or tree event is about, e.g. the selection that is dragged or clicked.
    /// </summary>
    public class ListViewItemsEventArgs : RoutedEventArgs
    {
        public ListViewItemsEventArgs(RoutedEvent routedEvent, IList items)
            : base(routedEvent)
        {
            Items = items;
        }

        public IList Items { get; private set; }
    }
}
