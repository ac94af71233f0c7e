// Stand-in for the CAD host's interop types: the host application with the events add-ins subscribe to.
namespace SolidWorks.Interop.sldworks
{
  public interface SldWorks : ISldWorks
  {
    event DSldWorksEvents_ActiveDocChangeNotifyEventHandler ActiveDocChangeNotify;

    event DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler ActiveModelDocChangeNotify;

    event DSldWorksEvents_DocumentLoadNotify2EventHandler DocumentLoadNotify2;

    event DSldWorksEvents_FileNewNotify2EventHandler FileNewNotify2;

    event DSldWorksEvents_FileOpenPostNotifyEventHandler FileOpenPostNotify;

    event DSldWorksEvents_CommandOpenPreNotifyEventHandler CommandOpenPreNotify;

    event DSldWorksEvents_CommandCloseNotifyEventHandler CommandCloseNotify;
  }
}
