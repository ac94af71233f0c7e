// Stand-in for the CAD host's interop types: an item of the feature tree: the object it shows, its first child and next sibling.
namespace SolidWorks.Interop.sldworks
{
  public interface TreeControlItem
  {
    object Object { get; }

    TreeControlItem GetFirstChild();

    TreeControlItem GetNext();
  }
}
