/*
 * Watches an assembly document for destruction. It casts the document once at construction, then
 * adds or removes OnDestroy on DestroyNotify before passing on to the base handler.
 */
using SolidWorks.Interop.sldworks;

namespace Daldarix.SYLERIXPlugin
{
  public class AssemblyEventHandler : DocumentEventHandler
  {
    private readonly AssemblyDoc doc;

    public AssemblyEventHandler(ModelDoc2 modDoc, SwAddin addin) : base(modDoc, addin)
    {
      // Throws InvalidCastException when the document is not an assembly.
      doc = (AssemblyDoc)modDoc;
    }

    public override bool AttachEventHandlers()
    {
      doc.DestroyNotify += new DAssemblyDocEvents_DestroyNotifyEventHandler(OnDestroy);
      return base.AttachEventHandlers();
    }

    public override bool DetachEventHandlers()
    {
      doc.DestroyNotify -= new DAssemblyDocEvents_DestroyNotifyEventHandler(OnDestroy);
      return base.DetachEventHandlers();
    }
  }
}
