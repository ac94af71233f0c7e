// Stand-in for the CAD host's interop types: a triangle of a mesh body.
namespace SolidWorks.Interop.sldworks
{
  public interface Facet
  {
    /// <summary>
    /// The three vertices (IVertex).
    /// </summary>
    dynamic GetFacetVertices();
  }
}
