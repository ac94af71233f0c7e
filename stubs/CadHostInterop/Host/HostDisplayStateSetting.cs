// Stand-in for the CAD host program (not rebuilt): an appearance query's entities and options.
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostDisplayStateSetting : DisplayStateSetting
  {
    public object Entities { get; set; }

    public int Option { get; set; }

    public bool PartLevel { get; set; }
  }
}
