/*
 * Watches a part document for destruction. It casts the document once at construction, then adds
 * or removes OnDestroy on DestroyNotify before passing on to the base handler.
 */
using SolidWorks.Interop.sldworks;

namespace Daldarix.SYLERIXPlugin
{
  public class PartEventHandler : DocumentEventHandler
  {
    private readonly PartDoc doc;

    public PartEventHandler(ModelDoc2 modDoc, SwAddin addin) : base(modDoc, addin)
    {
      // Throws InvalidCastException when the document is not a part.
      doc = (PartDoc)modDoc;
    }

    public override bool AttachEventHandlers()
    {
      doc.DestroyNotify += new DPartDocEvents_DestroyNotifyEventHandler(OnDestroy);
      return base.AttachEventHandlers();
    }

    public override bool DetachEventHandlers()
    {
      doc.DestroyNotify -= new DPartDocEvents_DestroyNotifyEventHandler(OnDestroy);
      return base.DetachEventHandlers();
    }
  }
}
