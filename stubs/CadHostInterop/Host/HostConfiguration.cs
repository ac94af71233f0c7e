// Stand-in for the CAD host program (not rebuilt): the one configuration of a document and the manager that hands it out.
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostConfiguration : Configuration, ConfigurationManager
  {
    public string Name { get; set; } = "Default";

    public HostScene Scene { get; } = new HostScene();

    public Configuration ActiveConfiguration => this;

    public SWScene GetScene()
    {
      return Scene;
    }

    public Component2 GetRootComponent3(bool Resolve)
    {
      return null;
    }
  }
}
