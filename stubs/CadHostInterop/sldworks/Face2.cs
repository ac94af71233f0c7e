// Stand-in for the CAD host's interop types: a face of a body and its tessellation.
namespace SolidWorks.Interop.sldworks
{
  public interface Face2
  {
    /// <summary>
    /// Triangle strips as floats: the strip count and each strip's vertex count (their bits are ints), then x, y, z of each vertex.
    /// </summary>
    object GetTessTriStrips(bool NoConversion);

    /// <summary>
    /// The normals, laid out as GetTessTriStrips.
    /// </summary>
    object GetTessTriStripNorms();

    /// <summary>
    /// The texture coordinates: the same header, then u, v of each vertex.
    /// </summary>
    object GetTessTriStripTextures();

    bool HasTextureCoordinates();

    Texture GetTexture(string ConfigurationName);

    object GetFeature();

    int IGetDecalProperties(Decal Decal, ref FaceDecalProperties FaceDecalProperties);

    dynamic GetAllAssemblyDecalProperties();
  }
}
