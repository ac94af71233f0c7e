// Stand-in for the CAD host's interop types: the CommandManager tab ICommandManager.GetCommandTab/AddCommandTab return.
namespace SolidWorks.Interop.sldworks
{
  public interface CommandTab
  {
    CommandTabBox AddCommandTabBox();

    bool AddSeparator(CommandTabBox Box, int CommandID);
  }
}
