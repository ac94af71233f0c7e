// Stand-in for the CAD host's interop types: the display-state appearance of an entity: its colour and light values.
namespace SolidWorks.Interop.sldworks
{
  public interface IAppearanceSetting
  {
    int Color { get; }

    double Ambient { get; }

    double Diffuse { get; }

    double Specular { get; }

    int SpecularColor { get; }

    double Shininess { get; }

    double Transparency { get; }

    double Reflection { get; }

    double Luminous { get; }
  }
}
