// Stand-in for the CAD host program (not rebuilt): a camera feature of a document.
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostCamera : ICamera, Feature
  {
    public HostCamera(string name, HostMathVector position, HostMathVector target)
    {
      Name = name;
      Position = position;
      TargetPointPosition = target;
    }

    public string Name { get; }

    public int ID { get; set; }

    public double AspectRatio { get; set; } = 1.5;

    public bool Perspective { get; set; } = true;

    public double FieldOfViewAngle { get; set; } = 0.6;

    public bool LockCameraPosition { get; set; }

    public HostMathVector Position { get; }

    public MathPoint TargetPointPosition { get; }

    public MathVector UpVector { get; set; } = new HostMathVector(0, 1, 0);

    public int Visible => 0;

    public MathPoint GetPosition()
    {
      return Position;
    }

    public MathVector GetUpVector()
    {
      return UpVector;
    }

    public string GetTypeName2()
    {
      return "CameraFeature";
    }

    /// <summary>
    /// Gives one false whatever configurations are asked for, where the host returns one value per
    /// requested configuration.
    /// </summary>
    public dynamic IsSuppressed2(int Config_opt, object Config_names)
    {
      return new[] { false };
    }

    public Texture GetTexture(string ConfigurationName)
    {
      return null;
    }

    public dynamic GetFaces()
    {
      return new object[0];
    }
  }
}
