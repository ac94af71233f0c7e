// Stand-in for the CAD host program (not rebuilt): the view of a document (one per document here).
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostModelView : ModelView
  {
    public event DModelViewEvents_DestroyNotify2EventHandler DestroyNotify2;

    public object GetNext()
    {
      return null;
    }

    internal void Close()
    {
      DestroyNotify2?.Invoke(0);
    }
  }
}
