// Stand-in for the CAD host's interop types: a mesh body and its facets.
namespace SolidWorks.Interop.sldworks
{
  public interface GraphicsBody
  {
    int GetFacetCount();

    object GetFacets();
  }
}
