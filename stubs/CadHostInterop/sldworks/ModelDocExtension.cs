// Stand-in for the CAD host's interop types: the document extension IModelDoc2.Extension returns.
namespace SolidWorks.Interop.sldworks
{
  public interface ModelDocExtension
  {
    bool SaveAs(string Name, int Version, int Options, object ExportData, ref int Errors, ref int Warnings);

    bool RunCommand(int CommandID, string NewTitle);

    object GetMotionStudyManager();
  }
}
