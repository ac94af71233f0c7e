// Stand-in for the CAD host program (not rebuilt): an open document (part, assembly or drawing) with one view; what it saves is its Data as text.
using System;
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace CadHost
{
  public class HostDocument : ModelDoc2, PartDoc, AssemblyDoc, DrawingDoc
  {
    private readonly HostModelView view = new HostModelView();
    private DPartDocEvents_DestroyNotifyEventHandler partDestroyNotify;
    private DAssemblyDocEvents_DestroyNotifyEventHandler assemblyDestroyNotify;
    private DDrawingDocEvents_DestroyNotifyEventHandler drawingDestroyNotify;

    /// <summary>
    /// A document of the given type; an empty path is a document not saved yet.
    /// </summary>
    public HostDocument(swDocumentTypes_e type, string title, string pathName, string data)
    {
      Type = type;
      Title = title;
      PathName = pathName;
      Data = data;
      Extension = new HostDocumentExtension(this);
    }

    public swDocumentTypes_e Type { get; }

    public string Title { get; set; }

    public string PathName { get; set; }

    public string Data { get; set; }

    /// <summary>
    /// True while the document has changes not saved.
    /// </summary>
    public bool Modified { get; set; }

    public HostMotionStudyManager MotionStudies { get; } = new HostMotionStudyManager();

    public HostApplication Application { get; internal set; }

    public ModelDocExtension Extension { get; }

    event DPartDocEvents_DestroyNotifyEventHandler PartDoc.DestroyNotify
    {
      add { partDestroyNotify += value; }
      remove { partDestroyNotify -= value; }
    }

    event DAssemblyDocEvents_DestroyNotifyEventHandler AssemblyDoc.DestroyNotify
    {
      add { assemblyDestroyNotify += value; }
      remove { assemblyDestroyNotify -= value; }
    }

    event DDrawingDocEvents_DestroyNotifyEventHandler DrawingDoc.DestroyNotify
    {
      add { drawingDestroyNotify += value; }
      remove { drawingDestroyNotify -= value; }
    }

    /// <summary>
    /// Writes the document to a file; false, with Errors set, when the file cannot be written.
    /// </summary>
    internal bool Write(string pathName, ref int Errors)
    {
      try
      {
        File.WriteAllText(pathName, Data);
        return true;
      }
      catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
      {
        Errors = 1;
        return false;
      }
    }

    internal void Close()
    {
      view.Close();
      partDestroyNotify?.Invoke();
      assemblyDestroyNotify?.Invoke();
      drawingDestroyNotify?.Invoke();
    }

    public string GetTitle()
    {
      return Title;
    }

    public string GetPathName()
    {
      return PathName;
    }

    public new int GetType()
    {
      return (int)Type;
    }

    public object GetFirstModelView()
    {
      return view;
    }

    public dynamic GetNext()
    {
      return Application?.NextDocument(this);
    }

    public bool GetSaveFlag()
    {
      return Modified;
    }

    public bool Save3(int Options, ref int Errors, ref int Warnings)
    {
      if (PathName.Length == 0 || !Write(PathName, ref Errors))
      {
        Errors = 1;
        return false;
      }
      Modified = false;
      return true;
    }
  }
}
