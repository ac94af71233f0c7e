// Stand-in for the CAD host's interop types: a render material as the host hands it out.
namespace SolidWorks.Interop.sldworks
{
  public interface RenderMaterial : IRenderMaterial
  {
  }
}
