// Stand-in for the CAD host program (not rebuilt): its open documents, command manager, messages and events, as an add-in sees them.
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostApplication : SldWorks
  {
    private readonly List<HostDocument> documents = new List<HostDocument>();
    private readonly HostCommandManager commandManager = new HostCommandManager();
    private HostDocument activeDocument;
    private object addinCallbacks;

    /// <summary>
    /// The user interface language the host reports.
    /// </summary>
    public string Language { get; set; } = "english";

    /// <summary>
    /// The button the user answers every message with.
    /// </summary>
    public int MessageAnswer { get; set; }

    /// <summary>
    /// The messages shown to the user, in order.
    /// </summary>
    public List<string> Messages { get; } = new List<string>();

    /// <summary>
    /// The IDs of the host commands run, in order.
    /// </summary>
    public List<int> CommandsRun { get; } = new List<int>();

    public HostCommandManager CommandManager => commandManager;

    /// <summary>
    /// The kind of host (swApplicationType_e): 0, the desktop program.
    /// </summary>
    public int ApplicationType { get; set; }

    public event DSldWorksEvents_ActiveDocChangeNotifyEventHandler ActiveDocChangeNotify;

    public event DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler ActiveModelDocChangeNotify;

    public event DSldWorksEvents_DocumentLoadNotify2EventHandler DocumentLoadNotify2;

    public event DSldWorksEvents_FileNewNotify2EventHandler FileNewNotify2;

    public event DSldWorksEvents_FileOpenPostNotifyEventHandler FileOpenPostNotify;

    public event DSldWorksEvents_CommandOpenPreNotifyEventHandler CommandOpenPreNotify;

    public event DSldWorksEvents_CommandCloseNotifyEventHandler CommandCloseNotify;

    public dynamic ActiveDoc => activeDocument;

    /// <summary>
    /// Opens a document and makes it the active one.
    /// </summary>
    public void Open(HostDocument document)
    {
      documents.Add(document);
      document.Application = this;
      DocumentLoadNotify2?.Invoke(document.GetTitle(), document.GetPathName());
      FileOpenPostNotify?.Invoke(document.GetPathName());
      Activate(document);
    }

    public void Activate(HostDocument document)
    {
      activeDocument = document;
      ActiveModelDocChangeNotify?.Invoke();
      ActiveDocChangeNotify?.Invoke();
    }

    /// <summary>
    /// Closes a document; the last one opened of the others becomes active.
    /// </summary>
    public void Close(HostDocument document)
    {
      documents.Remove(document);
      document.Close();
      if (activeDocument == document)
      {
        activeDocument = null;
        if (documents.Count > 0)
          Activate(documents.Last());
      }
    }

    /// <summary>
    /// Presses a command button as the user does: the host asks the add-in's enable method of the item and,
    /// when it answers 1, calls the item's callback; both by name on the add-in's callback object, with the
    /// default values of their parameters.
    /// </summary>
    public bool Click(int userID)
    {
      var item = commandManager.FindItem(userID);
      if ((int)CallAddin(item.EnableMethod) != 1)
        return false;
      CallAddin(item.CallbackFunction);
      return true;
    }

    private object CallAddin(string methodName)
    {
      var method = addinCallbacks.GetType().GetMethod(methodName);
      return method.Invoke(addinCallbacks, method.GetParameters().Select(p => p.DefaultValue).ToArray());
    }

    internal HostDocument NextDocument(HostDocument document)
    {
      var next = documents.IndexOf(document) + 1;
      return next < documents.Count ? documents[next] : null;
    }

    public dynamic GetFirstDocument()
    {
      return documents.FirstOrDefault();
    }

    public int SendMsgToUser2(string Message, int Icon, int Buttons)
    {
      Messages.Add(Message);
      return MessageAnswer;
    }

    public string GetCurrentLanguage()
    {
      return Language;
    }

    public bool SetAddinCallbackInfo(int ModuleHandle, object AddinCallbacks, int Cookie)
    {
      addinCallbacks = AddinCallbacks;
      return true;
    }

    public object Command(int Command, object Args)
    {
      CommandsRun.Add(Command);
      return null;
    }

    public CommandManager GetCommandManager(int Cookie)
    {
      return commandManager;
    }
  }
}
