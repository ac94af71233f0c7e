// Stand-in for the CAD host's interop types: an assembly document: its components' state, box and events.
namespace SolidWorks.Interop.sldworks
{
  public interface AssemblyDoc
  {
    event DAssemblyDocEvents_DestroyNotifyEventHandler DestroyNotify;

    int ResolveAllLightWeightComponents(bool WarnUser);

    dynamic GetBox(int Options);
  }
}
