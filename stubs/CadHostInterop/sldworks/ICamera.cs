// Stand-in for the CAD host's interop types: a camera of a document.
namespace SolidWorks.Interop.sldworks
{
  public interface ICamera
  {
    int ID { get; }

    double AspectRatio { get; }

    bool Perspective { get; }

    double FieldOfViewAngle { get; }

    bool LockCameraPosition { get; }

    MathPoint TargetPointPosition { get; }

    MathPoint GetPosition();

    MathVector GetUpVector();
  }
}
