// Stand-in for the CAD host program (not rebuilt): a box of buttons on a CommandManager tab.
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostCommandTabBox : CommandTabBox
  {
    public List<int> CommandIDs { get; } = new List<int>();

    public List<int> TextTypes { get; } = new List<int>();

    public bool AddCommands(object CommandIDs, object TextType)
    {
      this.CommandIDs.AddRange((int[])CommandIDs);
      TextTypes.AddRange((int[])TextType);
      return true;
    }
  }
}
