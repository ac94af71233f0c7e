// Stand-in for the CAD host's interop types (swconst): the file version a document is saved in.
namespace SolidWorks.Interop.swconst
{
  public enum swSaveAsVersion_e
  {
    swSaveAsCurrentVersion = 0
  }
}
