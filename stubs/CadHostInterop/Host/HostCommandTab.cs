// Stand-in for the CAD host program (not rebuilt): a CommandManager tab of one document type, its boxes of buttons and separators.
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostCommandTab : CommandTab
  {
    public HostCommandTab(int documentType, string name)
    {
      DocumentType = documentType;
      Name = name;
    }

    public int DocumentType { get; }

    public string Name { get; }

    public List<HostCommandTabBox> Boxes { get; } = new List<HostCommandTabBox>();

    /// <summary>
    /// The command IDs a separator stands before.
    /// </summary>
    public List<int> Separators { get; } = new List<int>();

    public CommandTabBox AddCommandTabBox()
    {
      var box = new HostCommandTabBox();
      Boxes.Add(box);
      return box;
    }

    public bool AddSeparator(CommandTabBox Box, int CommandID)
    {
      Separators.Add(CommandID);
      return true;
    }
  }
}
