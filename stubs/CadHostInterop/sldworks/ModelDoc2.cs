// Stand-in for the CAD host's interop types: a document (part, assembly or drawing) as the host hands it out.
namespace SolidWorks.Interop.sldworks
{
  public interface ModelDoc2 : IModelDoc2
  {
  }
}
