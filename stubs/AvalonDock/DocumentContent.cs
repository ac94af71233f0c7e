// Stand-in for AvalonDock 1.x (not served): a document shown in a document pane; here a plain tab item.
using System.Windows.Controls;

namespace AvalonDock
{
    public class DocumentContent : TabItem
    {
    }
}
