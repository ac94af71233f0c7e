// Stand-in for the CAD host's interop types (swconst): the kinds of document.
namespace SolidWorks.Interop.swconst
{
  public enum swDocumentTypes_e
  {
    swDocPART = 1,
    swDocASSEMBLY = 2,
    swDocDRAWING = 3
  }
}
