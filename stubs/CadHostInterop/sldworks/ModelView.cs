// Stand-in for the CAD host's interop types: a view of a document, with its events.
namespace SolidWorks.Interop.sldworks
{
  public interface ModelView : IModelView
  {
    event DModelViewEvents_DestroyNotify2EventHandler DestroyNotify2;

    /// <summary>
    /// The view's orientation and placement as an array of doubles; elements 0 to 8 are the rotation.
    /// </summary>
    dynamic Xform { get; }

    ICamera Camera { get; }
  }
}
