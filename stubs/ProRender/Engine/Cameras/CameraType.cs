// Stand-in for the ProRender engine's camera kinds (LANLETRA.ProRender.Engine.Cameras.CameraType).
namespace LANLETRA.ProRender.Engine.Cameras
{
    public enum CameraType
    {
        Pinhole,
        ThinLens
    }
}
