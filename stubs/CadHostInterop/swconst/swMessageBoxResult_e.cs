// Stand-in for the CAD host's interop types (swconst): the button the user answered a message with.
namespace SolidWorks.Interop.swconst
{
  public enum swMessageBoxResult_e
  {
    swMbHitYes = 6
  }
}
