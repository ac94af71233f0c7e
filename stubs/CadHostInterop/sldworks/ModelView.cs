// Stand-in for the CAD host's interop types: a view of a document, with its events.
namespace SolidWorks.Interop.sldworks
{
  public interface ModelView : IModelView
  {
    event DModelViewEvents_DestroyNotify2EventHandler DestroyNotify2;
  }
}
