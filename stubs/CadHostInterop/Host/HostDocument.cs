// Stand-in for the CAD host program (not rebuilt): an open document (part, assembly or drawing) with one view, one configuration, the bodies, appearances, decals, cameras and lights it is given; what it saves is its Data as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace CadHost
{
  public class HostDocument : ModelDoc2, PartDoc, AssemblyDoc, DrawingDoc
  {
    private readonly HostModelView view = new HostModelView();
    private readonly HostConfiguration configuration = new HostConfiguration();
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

    public List<HostBody> Bodies { get; } = new List<HostBody>();

    /// <summary>
    /// The appearances of the document, each with the entities (document, bodies, faces) it is applied to.
    /// </summary>
    public List<HostRenderMaterial> Appearances { get; } = new List<HostRenderMaterial>();

    public List<HostDecal> Decals { get; } = new List<HostDecal>();

    public List<HostCamera> Cameras { get; } = new List<HostCamera>();

    /// <summary>
    /// The light sources, each as the host's array of light values (type, colour, position, direction, ...).
    /// </summary>
    public List<double[]> Lights { get; } = new List<double[]>();

    public HostScene Scene => configuration.Scene;

    public ConfigurationManager ConfigurationManager => configuration;

    /// <summary>
    /// No feature tree: assemblies are not walked by this stand-in.
    /// </summary>
    public FeatureManager FeatureManager => null;

    public dynamic ActiveView => view;

    public bool Visible { get; set; } = true;

    /// <summary>
    /// The light values of a light source by its index.
    /// </summary>
    public double[] this[int index] => Lights[index];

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

    public dynamic GetActiveConfiguration()
    {
      return configuration;
    }

    public dynamic GetModelViewNames()
    {
      return new string[0];
    }

    public int GetLightSourceCount()
    {
      return Lights.Count;
    }

    public bool ShowConfiguration2(string ConfigurationName)
    {
      return ConfigurationName == configuration.Name;
    }

    public dynamic GetBodies2(int BodyType, bool BVisibleOnly)
    {
      return Bodies.Count == 0 ? null : Bodies.Cast<object>().ToArray();
    }

    /// <summary>
    /// The box around the faces of all bodies: min x, y, z then max x, y, z.
    /// </summary>
    public dynamic GetPartBox(bool RetInMeters)
    {
      var positions = Bodies.SelectMany(body => body.Faces).SelectMany(face => face.Positions).ToArray();
      if (positions.Length == 0)
        return new double[6];
      var axes = Enumerable.Range(0, 3).Select(axis => positions.Where((value, index) => index % 3 == axis).ToArray()).ToArray();
      return axes.Select(values => (double)values.Min()).Concat(axes.Select(values => (double)values.Max())).ToArray();
    }

    public dynamic GetBox(int Options)
    {
      return GetPartBox(true);
    }

    public int ResolveAllLightWeightComponents(bool WarnUser)
    {
      return 0;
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
