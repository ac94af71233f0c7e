// Stand-in for the CAD host's interop types: a decal as the host hands it out; it is also a render material.
namespace SolidWorks.Interop.sldworks
{
  public interface Decal : IDecal
  {
  }
}
