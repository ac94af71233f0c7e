// Stand-in for the ProRender framework's camera settings (LANLETRA.ProRender.Framework.Data.CameraData, CameraMode).
using LANLETRA.ProRender.Framework.Maths;

namespace LANLETRA.ProRender.Framework.Data
{
    public enum CameraMode
    {
        Standard,
        Orthographic,
        Panoramic,
        PanoramicStereo
    }

    public class CameraData : DataObject
    {
        public CameraMode Mode { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 Target { get; set; }
        public Vector3 UpDirection { get; set; }
        public Matrix Transform { get; set; }
        public float FocalLength { get; set; }
        public bool DepthOfFieldEnabled { get; set; }
        public float FocusDistance { get; set; }
        public float FStop { get; set; }
        public float Exposure { get; set; }
        public float Ipd { get; set; }
        public float AspectRatio { get; set; }
        public float OrthoWidth { get; set; }
        public float LensShiftX { get; set; }
        public float LensShiftY { get; set; }
        public float NearZ { get; set; }
        public float FarZ { get; set; }
        public Point2 Resolution { get; set; }
        public Rect2 Tile { get; set; }
        public MotionData Motion { get; set; }
    }
}
