// Stand-in for the CAD host's interop types: a vector.
namespace SolidWorks.Interop.sldworks
{
  public interface MathVector
  {
    dynamic ArrayData { get; }
  }
}
