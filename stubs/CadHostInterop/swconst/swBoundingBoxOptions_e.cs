// Stand-in for the CAD host's interop types (swconst): the options of an assembly's box.
namespace SolidWorks.Interop.swconst
{
  public enum swBoundingBoxOptions_e
  {
    swBoundingBoxIncludeRefPlanes = 1
  }
}
