// Stand-in for the CAD host's interop types: how a decal lies on one face.
namespace SolidWorks.Interop.sldworks
{
  public interface FaceDecalProperties
  {
    string TextureFilename { get; }

    double TextureTranslationU { get; }

    double TextureTranslationV { get; }

    double TextureTranslationX { get; }

    double TextureTranslationY { get; }

    double TextureUScale { get; }

    double TextureVScale { get; }

    double TextureAngle { get; }

    double TextureAngleUV { get; }

    bool TextureMirrored { get; }
  }
}
