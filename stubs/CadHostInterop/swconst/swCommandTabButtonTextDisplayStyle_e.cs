// Stand-in for the CAD host's interop types (swconst): where a CommandManager tab button shows its text.
namespace SolidWorks.Interop.swconst
{
  public enum swCommandTabButtonTextDisplayStyle_e
  {
    swCommandTabButton_TextBelow = 1
  }
}
