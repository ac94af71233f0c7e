// Stand-in for the CAD host's interop types: a body of a part, with its faces.
namespace SolidWorks.Interop.sldworks
{
  public interface Body2 : IBody2
  {
    string Name { get; }

    bool Visible { get; }

    dynamic GetFaces();

    Texture GetTexture(string ConfigurationName);

    object GetGraphicsBody();
  }
}
