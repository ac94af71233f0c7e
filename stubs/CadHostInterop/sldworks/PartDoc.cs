// Stand-in for the CAD host's interop types: the events of a part document.
namespace SolidWorks.Interop.sldworks
{
  public interface PartDoc
  {
    event DPartDocEvents_DestroyNotifyEventHandler DestroyNotify;
  }
}
