// Stand-in for the CAD host's interop types: the events of a drawing document.
namespace SolidWorks.Interop.sldworks
{
  public interface DrawingDoc
  {
    event DDrawingDocEvents_DestroyNotifyEventHandler DestroyNotify;
  }
}
