// Stand-in for the CAD host's interop types: a body of a part.
namespace SolidWorks.Interop.sldworks
{
  public interface IBody2
  {
    /// <summary>
    /// The kind of body; 7 is a graphics (mesh) body.
    /// </summary>
    new int GetType();
  }
}
