// Stand-in for the CAD host program (not rebuilt): the extension of a document (save as, host commands, motion studies).
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace CadHost
{
  public class HostDocumentExtension : ModelDocExtension
  {
    private readonly HostDocument document;

    public HostDocumentExtension(HostDocument document)
    {
      this.document = document;
    }

    /// <summary>
    /// Writes the document under another name; unless saved as a copy, the document then stands under that name.
    /// </summary>
    public bool SaveAs(string Name, int Version, int Options, object ExportData, ref int Errors, ref int Warnings)
    {
      if (!document.Write(Name, ref Errors))
        return false;
      if ((Options & (int)swSaveAsOptions_e.swSaveAsOptions_Copy) == 0)
      {
        document.PathName = Name;
        document.Title = Path.GetFileName(Name);
        document.Modified = false;
      }
      return true;
    }

    public bool RunCommand(int CommandID, string NewTitle)
    {
      document.Application.CommandsRun.Add(CommandID);
      return true;
    }

    public object GetMotionStudyManager()
    {
      return document.MotionStudies;
    }
  }
}
