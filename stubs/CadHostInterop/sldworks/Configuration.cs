// Stand-in for the CAD host's interop types: a configuration of a document: its name, scene and root component.
namespace SolidWorks.Interop.sldworks
{
  public interface Configuration
  {
    string Name { get; }

    SWScene GetScene();

    Component2 GetRootComponent3(bool Resolve);
  }
}
