// Stand-in for the CAD host program (not rebuilt): a decal, a render material with an image and an optional mask.
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostDecal : HostRenderMaterial, Decal
  {
    public HostDecal(string imageFileName, params object[] entities)
      : base(imageFileName, entities)
    {
      TextureFilename = imageFileName;
    }

    public string MaskFilename { get; set; } = string.Empty;

    public bool MaskInvert { get; set; }

    public int MaskType { get; set; }
  }
}
