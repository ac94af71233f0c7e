// Stand-in for the CAD host's interop types: the document extension IModelDoc2.Extension returns.
namespace SolidWorks.Interop.sldworks
{
  public interface ModelDocExtension
  {
  }
}
