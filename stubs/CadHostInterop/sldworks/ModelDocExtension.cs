// Stand-in for the CAD host's interop types: the document extension IModelDoc2.Extension returns.
namespace SolidWorks.Interop.sldworks
{
  public interface ModelDocExtension
  {
    bool SaveAs(string Name, int Version, int Options, object ExportData, ref int Errors, ref int Warnings);

    bool RunCommand(int CommandID, string NewTitle);

    object GetMotionStudyManager();

    Texture GetTexture(string ConfigurationName);

    int GetDecalsCount();

    dynamic GetDecals();

    dynamic GetRenderMaterials2(int DisplayStateOption, object DisplayStateNames);

    RenderMaterial CreateRenderMaterial(string FileName);

    DisplayStateSetting GetDisplayStateSetting(int Option);

    /// <summary>
    /// The host's indexed property: indexed by a display state setting, it gives the appearances of its entities.
    /// </summary>
    dynamic DisplayStateSpecMaterialPropertyValues { get; }

    dynamic GetNamedViewRotation(string ViewName);

    int GetCameraCount();

    dynamic GetCameraById(int Id);

    bool GetSunLightSourcePropertyValues(out MathVector Direction, out double NorthLatitude, out double EastLongitude, out double TimeZoneUtcOffset, out string DateTime);

    bool GetSunLightAdvancedPropertyValues(out double Haze, out double SunDiameter, out int GroundColor, out double SkyGamma);

    bool GetLightEnabledInRender(int Index);

    bool ExtractImageData(string ImagePath, out object ImageData);
  }
}
