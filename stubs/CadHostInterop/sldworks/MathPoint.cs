// Stand-in for the CAD host's interop types: a point.
namespace SolidWorks.Interop.sldworks
{
  public interface MathPoint
  {
    dynamic ArrayData { get; }
  }
}
