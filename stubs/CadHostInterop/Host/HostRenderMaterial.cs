// Stand-in for the CAD host program (not rebuilt): an appearance (render material) and the entities it is applied to.
using System.Collections.Generic;
using System.Threading;
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostRenderMaterial : RenderMaterial
  {
    private static int lastMaterialId;
    private readonly int materialId = Interlocked.Increment(ref lastMaterialId);

    public HostRenderMaterial(string fileName, params object[] entities)
    {
      FileName = fileName;
      Entities.AddRange(entities);
    }

    public List<object> Entities { get; } = new List<object>();

    public double XPosition { get; set; }
    public double YPosition { get; set; }
    public double RotationAngle { get; set; }
    public double Direction1RotationAngle { get; set; }
    public double Direction2RotationAngle { get; set; }
    public double Width { get; set; } = 0.1;
    public double Height { get; set; } = 0.1;
    public bool WidthMirror { get; set; }
    public bool HeightMirror { get; set; }
    public string FileName { get; set; }
    public string TextureFilename { get; set; } = string.Empty;
    public double Emission { get; set; }
    public int MappingType { get; set; }
    public double Reflectivity { get; set; }
    public double IndexOfRefraction { get; set; } = 1;
    public string BumpTextureFilename { get; set; } = string.Empty;

    /// <summary>
    /// The colour as 0x00BBGGRR.
    /// </summary>
    public int PrimaryColor { get; set; }
    public int SecondaryColor { get; set; }
    public int SurfaceFinishShaderType { get; set; }
    public double KnurlHeightCap { get; set; }
    public double DimpleSize { get; set; }
    public string CustomHoleMeshFile { get; set; } = string.Empty;
    public double FaceWidth { get; set; } = 1;
    public double BumpStrength { get; set; }
    public double OffsetLatitude { get; set; }
    public double OffsetLongitude { get; set; }
    public double AlongAxis { get; set; }
    public double AboutAxis { get; set; }
    /// <summary>
    /// Always false, so no DSPBR data reaches callers; the host reports true for appearances that
    /// carry such properties.
    /// </summary>
    public bool HasDSPBRProperties => false;

    public object GetEntities()
    {
      return Entities.Count == 0 ? null : Entities.ToArray();
    }

    public bool AddEntity(object Entity)
    {
      Entities.Add(Entity);
      return true;
    }

    public void GetMaterialIds(out int PWMaterialId1, out int PWMaterialId2)
    {
      PWMaterialId1 = materialId;
      PWMaterialId2 = 0;
    }

    /// <summary>
    /// These three getters give fixed vectors and ignore the mapping properties above, while the
    /// host derives them from the appearance's mapping.
    /// </summary>
    public void GetUDirection2(out double UDir_X, out double UDir_Y, out double UDir_Z)
    {
      UDir_X = 1; UDir_Y = 0; UDir_Z = 0;
    }

    public void GetVDirection2(out double VDir_X, out double VDir_Y, out double VDir_Z)
    {
      VDir_X = 0; VDir_Y = 1; VDir_Z = 0;
    }

    public void GetCenterPoint2(out double CenterPt_X, out double CenterPt_Y, out double CenterPt_Z)
    {
      CenterPt_X = 0; CenterPt_Y = 0; CenterPt_Z = 0;
    }

    public object GetDSPBRMaterial()
    {
      return null;
    }
  }
}
