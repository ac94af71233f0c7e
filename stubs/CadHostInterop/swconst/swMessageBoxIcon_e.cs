// Stand-in for the CAD host's interop types (swconst): the icon of a message to the user.
namespace SolidWorks.Interop.swconst
{
  public enum swMessageBoxIcon_e
  {
    swMbQuestion = 3
  }
}
