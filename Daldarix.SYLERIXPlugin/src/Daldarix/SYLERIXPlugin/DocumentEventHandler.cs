using System.Collections;
using SolidWorks.Interop.sldworks;

namespace Daldarix.SYLERIXPlugin
{
  /// <summary>
  /// The events of one open document. The handler of each document type adds the document's own destroy
  /// event; this base connects the document's views. When the document closes, its handler detaches itself
  /// and the add-in forgets the document.
  /// </summary>
  public class DocumentEventHandler
  {
    protected ModelDoc2 document;
    protected SwAddin userAddin;

    // Connected views and the destroy handler attached to each.
    private readonly Hashtable openModelViews = new Hashtable();

    public DocumentEventHandler(ModelDoc2 modDoc, SwAddin addin)
    {
      document = modDoc;
      userAddin = addin;
    }

    public virtual bool AttachEventHandlers()
    {
      ConnectModelViews();
      return true;
    }

    public virtual bool DetachEventHandlers()
    {
      object[] views = new object[openModelViews.Count];
      openModelViews.Keys.CopyTo(views, 0);
      foreach (ModelView view in views)
      {
        DisconnectModelView(view);
      }

      userAddin.DetachModelEventHandler(document);
      return true;
    }

    /// <summary>
    /// Connects the views of the document that are not connected yet, so a view opened later is picked up
    /// by calling this again.
    /// </summary>
    public void ConnectModelViews()
    {
      ModelView view = (ModelView)document.GetFirstModelView();

      while (view != null)
      {
        if (!openModelViews.Contains(view))
        {
          ModelView connected = view;
          DModelViewEvents_DestroyNotify2EventHandler onDestroy = destroyType =>
          {
            DisconnectModelView(connected);
            return 0;
          };
          connected.DestroyNotify2 += onDestroy;
          openModelViews.Add(connected, onDestroy);
        }
        view = (ModelView)view.GetNext();
      }
    }

    private void DisconnectModelView(ModelView view)
    {
      view.DestroyNotify2 -= (DModelViewEvents_DestroyNotify2EventHandler)openModelViews[view];
      openModelViews.Remove(view);
    }

    protected int OnDestroy()
    {
      DetachEventHandlers();
      return 0;
    }
  }
}
