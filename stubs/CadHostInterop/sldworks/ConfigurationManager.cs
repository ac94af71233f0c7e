// Stand-in for the CAD host's interop types: the configurations of a document.
namespace SolidWorks.Interop.sldworks
{
  public interface ConfigurationManager
  {
    Configuration ActiveConfiguration { get; }
  }
}
