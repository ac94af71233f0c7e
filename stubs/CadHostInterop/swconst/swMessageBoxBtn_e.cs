// Stand-in for the CAD host's interop types (swconst): the buttons of a message to the user.
namespace SolidWorks.Interop.swconst
{
  public enum swMessageBoxBtn_e
  {
    swMbYesNo = 5
  }
}
