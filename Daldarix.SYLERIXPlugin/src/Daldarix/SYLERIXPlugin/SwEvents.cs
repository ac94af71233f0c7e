/*
 * Subscribes and unsubscribes seven application-level handlers of the add-in on SwEventPtr. The
 * detach method mirrors the attach method line for line. Both lists must be kept in step: a
 * handler added here but not removed below keeps receiving host events after detach. Either method
 * must only run while SwEventPtr refers to the host's event source.
 */
using SolidWorks.Interop.sldworks;

namespace Daldarix.SYLERIXPlugin
{
  public partial class SwAddin
  {
    #region Sldworks Event Wiring
    /// <summary>
    /// Subscribes the application event callbacks of this add-in to the host.
    /// </summary>
    private void AttachSwEvents()
    {
      // Order of subscription does not matter; each event gets exactly one handler.
      SwEventPtr.ActiveDocChangeNotify += new DSldWorksEvents_ActiveDocChangeNotifyEventHandler(OnDocChange);
      SwEventPtr.DocumentLoadNotify2 += new DSldWorksEvents_DocumentLoadNotify2EventHandler(OnDocLoad);
      SwEventPtr.FileNewNotify2 += new DSldWorksEvents_FileNewNotify2EventHandler(OnFileNew);
      SwEventPtr.ActiveModelDocChangeNotify += new DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler(OnModelChange);
      SwEventPtr.FileOpenPostNotify += new DSldWorksEvents_FileOpenPostNotifyEventHandler(FileOpenPostNotify);
      SwEventPtr.CommandOpenPreNotify += new DSldWorksEvents_CommandOpenPreNotifyEventHandler(CommandOpenPreNotify);
      SwEventPtr.CommandCloseNotify += new DSldWorksEvents_CommandCloseNotifyEventHandler(CommandCloseNotify);
    }

    private void DetachSwEvents()
    {
      // A freshly built delegate still removes the earlier subscription, because delegates compare
      // equal by target object and method.
      SwEventPtr.ActiveDocChangeNotify -= new DSldWorksEvents_ActiveDocChangeNotifyEventHandler(OnDocChange);
      SwEventPtr.DocumentLoadNotify2 -= new DSldWorksEvents_DocumentLoadNotify2EventHandler(OnDocLoad);
      SwEventPtr.FileNewNotify2 -= new DSldWorksEvents_FileNewNotify2EventHandler(OnFileNew);
      SwEventPtr.ActiveModelDocChangeNotify -= new DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler(OnModelChange);
      SwEventPtr.FileOpenPostNotify -= new DSldWorksEvents_FileOpenPostNotifyEventHandler(FileOpenPostNotify);
      SwEventPtr.CommandOpenPreNotify -= new DSldWorksEvents_CommandOpenPreNotifyEventHandler(CommandOpenPreNotify);
      SwEventPtr.CommandCloseNotify -= new DSldWorksEvents_CommandCloseNotifyEventHandler(CommandCloseNotify);
    }
    #endregion
  }
}
