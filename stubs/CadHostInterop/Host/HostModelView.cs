// Stand-in for the CAD host program (not rebuilt): the view of a document (one per document here).
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostModelView : ModelView
  {
    public event DModelViewEvents_DestroyNotify2EventHandler DestroyNotify2;

    /// <summary>
    /// The rotation (row by row), the translation and the scale of the view; the add-in reads the view
    /// direction from the negated third column and the up direction from the negated second, so this one
    /// looks along -Z with Y up.
    /// </summary>
    public dynamic Xform { get; set; } = new double[] { 1, 0, 0, 0, -1, 0, 0, 0, 1, 0, 0, 0, 1 };

    public ICamera Camera { get; set; }

    public object GetNext()
    {
      return null;
    }

    internal void Close()
    {
      DestroyNotify2?.Invoke(0);
    }
  }
}
