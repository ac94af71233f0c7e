// Stand-in for the CAD host's interop types: the scene of a configuration: background, environment and floor.
namespace SolidWorks.Interop.sldworks
{
  public interface SWScene
  {
    string BackgroundEnvImage { get; }

    string BackgroundImage { get; }

    int BackgroundType { get; }

    int BackgroundTopGradientColor { get; }

    int BackgroundBottomGradientColor { get; }

    double EnvironmentRotation { get; }

    double EnvironmentSize { get; }

    bool FloorShadows { get; }

    bool FloorReflections { get; }

    bool FlattenFloor { get; }

    double FloorRotation { get; }

    double FloorWidth { get; }

    IRenderMaterial GetFloorAppearance();

    void GetFloorNormal(ref MathPoint Origin, ref MathVector Normal);
  }
}
