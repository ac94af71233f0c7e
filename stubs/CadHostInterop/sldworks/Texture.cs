// Stand-in for the CAD host's interop types: the texture mapping of an entity as the host hands it out.
namespace SolidWorks.Interop.sldworks
{
  public interface Texture : ITexture
  {
  }
}
