// Stand-in for the CAD host program (not rebuilt): a point or vector.
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostMathVector : MathPoint, MathVector
  {
    public HostMathVector(double x, double y, double z)
    {
      ArrayData = new[] { x, y, z };
    }

    public dynamic ArrayData { get; }
  }
}
