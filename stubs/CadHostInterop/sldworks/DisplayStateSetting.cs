// Stand-in for the CAD host's interop types: which entities and display states an appearance query is about.
namespace SolidWorks.Interop.sldworks
{
  public interface DisplayStateSetting
  {
    object Entities { get; set; }

    int Option { get; set; }

    bool PartLevel { get; set; }
  }
}
