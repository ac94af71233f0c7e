// Stand-in for the CAD host's interop types: the command group ICommandManager.CreateCommandGroup2 returns.
namespace SolidWorks.Interop.sldworks
{
  public interface CommandGroup : ICommandGroup
  {
  }
}
