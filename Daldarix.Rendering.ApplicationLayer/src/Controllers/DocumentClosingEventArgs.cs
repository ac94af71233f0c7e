// ReSharper disable once CheckNamespace
namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    /// <summary>
    /// The closing choice passed to handlers. The default constructor means Close.
    /// </summary>
    public class DocumentClosingEventArgs
    {


        public DocumentClosingOptions ClosingOptions { get; set; }

        public DocumentClosingEventArgs()
        {
            ClosingOptions = DocumentClosingOptions.Close;
        }

        public DocumentClosingEventArgs(bool cancel)
        {
            // True maps to Cancel and false maps to Close. SaveAndClose can only be set through
            // the property.
            ClosingOptions = cancel ? DocumentClosingOptions.Cancel : DocumentClosingOptions.Close;
        }
        /// <summary>
        /// True when closing should not go straight ahead, that is for Cancel or SaveAndClose.
        /// </summary>
        public bool IsCancelOrSaveAndClose()
        {
            return ClosingOptions == DocumentClosingOptions.Cancel || ClosingOptions == DocumentClosingOptions.SaveAndClose;
        }
    }
}
