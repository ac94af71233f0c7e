// Stand-in for the CAD host's interop types: the command manager the host returns from ISldWorks.GetCommandManager.
namespace SolidWorks.Interop.sldworks
{
  public interface CommandManager : ICommandManager
  {
  }
}
