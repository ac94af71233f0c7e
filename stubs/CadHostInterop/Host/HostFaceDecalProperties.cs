// Stand-in for the CAD host program (not rebuilt): how a decal lies on one face.
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostFaceDecalProperties : FaceDecalProperties
  {
    public string TextureFilename { get; set; }
    public double TextureTranslationU { get; set; }
    public double TextureTranslationV { get; set; }
    public double TextureTranslationX { get; set; }
    public double TextureTranslationY { get; set; }
    public double TextureUScale { get; set; } = 1;
    public double TextureVScale { get; set; } = 1;
    public double TextureAngle { get; set; }
    public double TextureAngleUV { get; set; }
    public bool TextureMirrored { get; set; }
  }
}
