// Stand-in for AvalonDock 1.x (not served): a document shown in a document pane; here a plain tab item.
namespace AvalonDock
{
    public class DocumentContent : ManagedContent
    {
        /// <summary>
        /// What kind of document the content holds, e.g. "Viewport".
        /// </summary>
        public string ContentTypeDescription { get; set; }
    }
}
