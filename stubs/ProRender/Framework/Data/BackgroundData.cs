// Stand-in for the ProRender framework's environment and background settings (LANLETRA.ProRender.Framework.Data.BackgroundData, EnvironmentType, BackgroundType).
using LANLETRA.ProRender.Framework.Maths;

namespace LANLETRA.ProRender.Framework.Data
{
    public enum EnvironmentType
    {
        Color,
        Image
    }

    public enum BackgroundType
    {
        Gradient,
        Transparent,
        Image
    }

    public class BackgroundData : DataObject
    {
        public EnvironmentType EnvironmentType { get; set; }
        public float[] EnvironmentImageHdr { get; set; }
        public byte[] EnvironmentImageLdr { get; set; }
        public byte[] EnvironmentImageRgbe { get; set; }
        public uint EnvironmentImageWidth { get; set; }
        public uint EnvironmentImageHeight { get; set; }
        public bool EnvironmentImageFlipY { get; set; }
        public float EnvironmentRotation { get; set; }
        public bool EnvironmentMirror { get; set; }
        public float EnvironmentBrightness { get; set; } = 1f;
        public float EnvironmentRadius { get; set; }
        public float EnvironmentHeight { get; set; }
        public bool EnvironmentFlatten { get; set; }
        public bool SunSkyEnabled { get; set; }
        public int SunSkySettingsHash { get; set; }
        public BackgroundType BackgroundType { get; set; }
        public Color TopGradientColor { get; set; }
        public float[] BackgroundImageHdr { get; set; }
        public byte[] BackgroundImageLdr { get; set; }
        public byte[] BackgroundImageRgbe { get; set; }
        public uint BackgroundImageWidth { get; set; }
        public uint BackgroundImageHeight { get; set; }
        public bool FillBackground { get; set; }

        public BackgroundData Copy() => CopyAs<BackgroundData>();
    }
}
