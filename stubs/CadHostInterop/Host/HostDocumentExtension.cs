// Stand-in for the CAD host program (not rebuilt): the extension of a document (save as, host commands, motion studies, appearances, decals, cameras; no sun, no named views).
using System.Collections;
using System.IO;
using System.Linq;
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

    public Texture GetTexture(string ConfigurationName)
    {
      return null;
    }

    public int GetDecalsCount()
    {
      return document.Decals.Count;
    }

    public dynamic GetDecals()
    {
      return document.Decals.Cast<object>().ToArray();
    }

    public dynamic GetRenderMaterials2(int DisplayStateOption, object DisplayStateNames)
    {
      return document.Appearances.Count == 0 ? null : document.Appearances.Cast<object>().ToArray();
    }

    public RenderMaterial CreateRenderMaterial(string FileName)
    {
      return new HostRenderMaterial(FileName) { PrimaryColor = 0xC0C0C0 };
    }

    public DisplayStateSetting GetDisplayStateSetting(int Option)
    {
      return new HostDisplayStateSetting { Option = Option };
    }

    /// <summary>
    /// No display-state appearance values: every query answers none.
    /// </summary>
    public dynamic DisplayStateSpecMaterialPropertyValues => new Hashtable();

    public dynamic GetNamedViewRotation(string ViewName)
    {
      return null;
    }

    public int GetCameraCount()
    {
      return document.Cameras.Count;
    }

    public dynamic GetCameraById(int Id)
    {
      return Id < document.Cameras.Count ? document.Cameras[Id] : null;
    }

    public bool GetSunLightSourcePropertyValues(out MathVector Direction, out double NorthLatitude, out double EastLongitude, out double TimeZoneUtcOffset, out string DateTime)
    {
      Direction = null;
      NorthLatitude = EastLongitude = TimeZoneUtcOffset = 0;
      DateTime = null;
      return false;
    }

    public bool GetSunLightAdvancedPropertyValues(out double Haze, out double SunDiameter, out int GroundColor, out double SkyGamma)
    {
      Haze = SunDiameter = SkyGamma = 0;
      GroundColor = 0;
      return false;
    }

    public bool GetLightEnabledInRender(int Index)
    {
      return true;
    }

    /// <summary>
    /// No images are embedded in the documents of this stand-in.
    /// </summary>
    public bool ExtractImageData(string ImagePath, out object ImageData)
    {
      ImageData = null;
      return false;
    }
  }
}
