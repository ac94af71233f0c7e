// Stand-in for the CAD host's interop types: a transform: three rotation axes, a translation and a scale.
namespace SolidWorks.Interop.sldworks
{
  public interface MathTransform
  {
    bool GetData2(ref object Xaxis, ref object Yaxis, ref object Zaxis, ref object TransVec, ref double Scale);
  }
}
