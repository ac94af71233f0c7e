// Stand-in for the CAD host's interop types: the feature tree of a document.
namespace SolidWorks.Interop.sldworks
{
  public interface FeatureManager
  {
    TreeControlItem GetFeatureTreeRootItem2(int Which);
  }
}
