// Stand-in for the CAD host's interop types: a box of buttons on a CommandManager tab.
namespace SolidWorks.Interop.sldworks
{
  public interface CommandTabBox
  {
    bool AddCommands(object CommandIDs, object TextType);
  }
}
