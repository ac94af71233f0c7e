// Stand-in for the CAD host program (not rebuilt): an add-in's command group (its menu and toolbar buttons).
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostCommandGroup : CommandGroup
  {
    private readonly HostCommandManager manager;

    public HostCommandGroup(HostCommandManager manager, int userID, string title)
    {
      this.manager = manager;
      UserID = userID;
      Title = title;
    }

    public int UserID { get; }

    public string Title { get; }

    public List<HostCommandItem> Items { get; } = new List<HostCommandItem>();

    public bool Active { get; private set; }

    public bool HasToolbar { get; set; }

    public bool HasMenu { get; set; }

    public object IconList { get; set; }

    public object MainIconList { get; set; }

    public bool Activate()
    {
      manager.Remember(UserID, Items.OrderBy(item => item.Position).Select(item => item.UserID).ToArray());
      Active = true;
      return true;
    }

    /// <summary>
    /// HintString is dropped here, while the host keeps it as the item's status-bar hint.
    /// </summary>
    public int AddCommandItem2(string Name, int Position, string HintString, string ToolTip, int ImageListIndex, string CallbackFunction, string EnableMethod, int UserID, int MenuTBOption)
    {
      Items.Add(new HostCommandItem
      {
        Name = Name,
        Position = Position,
        ToolTip = ToolTip,
        ImageListIndex = ImageListIndex,
        CallbackFunction = CallbackFunction,
        EnableMethod = EnableMethod,
        UserID = UserID,
        MenuTBOption = MenuTBOption,
        CommandID = manager.NewCommandID()
      });
      return Items.Count - 1;
    }

    public int AddSpacer2(int Position, int MenuTBOption)
    {
      Items.Add(new HostCommandItem { Position = Position, UserID = -1, MenuTBOption = MenuTBOption });
      return Items.Count - 1;
    }

    public int get_CommandID(int CommandIndex)
    {
      return Items[CommandIndex].CommandID;
    }
  }
}
