// Stand-in for the CAD host's interop types: a decal: its mask.
namespace SolidWorks.Interop.sldworks
{
  public interface IDecal
  {
    string MaskFilename { get; }

    bool MaskInvert { get; }

    int MaskType { get; }
  }
}
