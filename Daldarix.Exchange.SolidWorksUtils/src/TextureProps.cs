/*
 * Holds the texture mapping settings of one material: image and bump file names, scale,
 * translation, angle, mirroring, mapping mode, surface finish, projection frame (Center, UDir,
 * VDir) and other numeric values. It carries no logic. Each member keeps its type's default value
 * until a caller sets it.
 */
using Daldarix.Exchange.Common.Types;

namespace Daldarix.Exchange.SolidWorksUtils
{
    public class TextureProps
    {
        public bool UsesTextures { get; set; }
        public string Filename { get; set; }
        public Float2 Scale { get; set; }
        public Float2 Trans { get; set; }
        public float Angle { get; set; }
        public bool MirrorVertical { get; set; }
        public bool MirrorHorizontal { get; set; }
        public float FaceWidth { get; set; }
        public TextureMappingMode MappingMode { get; set; }
        public SurfaceFinishShaderType SurfaceFinish { get; set; }
        public Float3 Center { get; set; }
        public Float3 UDir { get; set; }
        public Float3 VDir { get; set; }
        public string BumpFilename { get; set; }
        public float BumpStrength { get; set; }
        public int KnurlFileNumber { get; set; }
        public int DimpleFileNumber { get; set; }
        public float OffsetLatitude { get; set; }
        public float OffsetLongitude { get; set; }
        public float AboutAxis { get; set; }
        public float AlongAxis { get; set; }
    }
}
