// Stand-in for the CAD host program (not rebuilt): the command manager that holds the add-ins' command groups and CommandManager tabs.
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostCommandManager : CommandManager
  {
    // The user IDs of each group's items as last shown, by position (-1 for a spacer); the host keeps them
    // after the group is removed, as it keeps them between sessions.
    private readonly Dictionary<int, int[]> registry = new Dictionary<int, int[]>();
    private int lastCommandID;

    public Dictionary<int, HostCommandGroup> Groups { get; } = new Dictionary<int, HostCommandGroup>();

    public List<HostCommandTab> Tabs { get; } = new List<HostCommandTab>();

    internal int NewCommandID()
    {
      return ++lastCommandID;
    }

    internal void Remember(int groupID, int[] userIDs)
    {
      registry[groupID] = userIDs;
    }

    internal HostCommandItem FindItem(int userID)
    {
      return Groups.Values.SelectMany(group => group.Items).First(item => item.UserID == userID);
    }

    public bool RemoveCommandGroup(int UserID)
    {
      return Groups.Remove(UserID);
    }

    public CommandTab GetCommandTab(int DocumentType, string TabName)
    {
      return Tabs.Find(tab => tab.DocumentType == DocumentType && tab.Name == TabName);
    }

    public CommandTab AddCommandTab(int DocumentType, string TabName)
    {
      var tab = new HostCommandTab(DocumentType, TabName);
      Tabs.Add(tab);
      return tab;
    }

    public bool RemoveCommandTab(CommandTab TabToRemove)
    {
      return Tabs.Remove((HostCommandTab)TabToRemove);
    }

    public CommandGroup CreateCommandGroup2(int UserID, string Title, string ToolTip, string Hint, int Position, bool IgnorePreviousVersion, ref int Errors)
    {
      var group = new HostCommandGroup(this, UserID, Title);
      Groups[UserID] = group;
      Errors = 0;
      return group;
    }

    public bool GetGroupDataFromRegistry(int UserGroupId, out object UserIDs)
    {
      int[] userIDs;
      var found = registry.TryGetValue(UserGroupId, out userIDs);
      UserIDs = userIDs;
      return found;
    }
  }
}
