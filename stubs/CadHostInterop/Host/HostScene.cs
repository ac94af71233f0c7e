// Stand-in for the CAD host program (not rebuilt): the scene of a configuration: a plain background, no environment image, no floor appearance.
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostScene : SWScene
  {
    public string BackgroundEnvImage { get; set; } = string.Empty;
    public string BackgroundImage { get; set; } = string.Empty;
    public int BackgroundType { get; set; }
    public int BackgroundTopGradientColor { get; set; } = 0xFFFFFF;
    public int BackgroundBottomGradientColor { get; set; } = 0xFFFFFF;
    public double EnvironmentRotation { get; set; }
    public double EnvironmentSize { get; set; } = 1;
    public bool FloorShadows { get; set; }
    public bool FloorReflections { get; set; }
    public bool FlattenFloor { get; set; }
    public double FloorRotation { get; set; }
    public double FloorWidth { get; set; } = 1;
    public IRenderMaterial FloorAppearance { get; set; }

    public IRenderMaterial GetFloorAppearance()
    {
      return FloorAppearance;
    }

    public void GetFloorNormal(ref MathPoint Origin, ref MathVector Normal)
    {
      Origin = new HostMathVector(0, 0, 0);
      Normal = new HostMathVector(0, 1, 0);
    }
  }
}
