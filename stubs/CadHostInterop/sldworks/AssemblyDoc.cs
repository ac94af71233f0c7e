// Stand-in for the CAD host's interop types: the events of an assembly document.
namespace SolidWorks.Interop.sldworks
{
  public interface AssemblyDoc
  {
    event DAssemblyDocEvents_DestroyNotifyEventHandler DestroyNotify;
  }
}
