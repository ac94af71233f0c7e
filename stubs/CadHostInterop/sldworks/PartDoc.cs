// Stand-in for the CAD host's interop types: a part document: its bodies, box and events.
namespace SolidWorks.Interop.sldworks
{
  public interface PartDoc
  {
    event DPartDocEvents_DestroyNotifyEventHandler DestroyNotify;

    dynamic GetBodies2(int BodyType, bool BVisibleOnly);

    /// <summary>
    /// The box of the part: min x, y, z then max x, y, z.
    /// </summary>
    dynamic GetPartBox(bool RetInMeters);
  }
}
