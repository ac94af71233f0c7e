/*
 * Watches a drawing document for destruction. It casts the document once at construction, then
 * adds or removes OnDestroy on DestroyNotify before passing on to the base handler.
 */
using SolidWorks.Interop.sldworks;

namespace Daldarix.SYLERIXPlugin
{
  public class DrawingEventHandler : DocumentEventHandler
  {
    private readonly DrawingDoc doc;

    public DrawingEventHandler(ModelDoc2 modDoc, SwAddin addin) : base(modDoc, addin)
    {
      // Throws InvalidCastException when the document is not a drawing.
      doc = (DrawingDoc)modDoc;
    }

    public override bool AttachEventHandlers()
    {
      doc.DestroyNotify += new DDrawingDocEvents_DestroyNotifyEventHandler(OnDestroy);
      return base.AttachEventHandlers();
    }

    public override bool DetachEventHandlers()
    {
      doc.DestroyNotify -= new DDrawingDocEvents_DestroyNotifyEventHandler(OnDestroy);
      return base.DetachEventHandlers();
    }
  }
}
