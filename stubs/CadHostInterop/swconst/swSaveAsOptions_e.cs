// Stand-in for the CAD host's interop types (swconst): how a document is saved.
namespace SolidWorks.Interop.swconst
{
  [System.Flags]
  public enum swSaveAsOptions_e
  {
    swSaveAsOptions_Copy = 2,
    swSaveAsOptions_SaveReferenced = 4
  }
}
