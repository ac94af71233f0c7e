// Stand-in for the CAD host's interop types (swconst): where a command item shows: menu, toolbar or both.
namespace SolidWorks.Interop.swconst
{
  [System.Flags]
  public enum swCommandItemType_e
  {
    swMenuItem = 1,
    swToolbarItem = 2
  }
}
