// Stand-in for the CAD host program (not rebuilt): a face of a body, given as triangles; its tessellation is those triangles, one strip each.
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;

namespace CadHost
{
  public class HostFace : Face2
  {
    private readonly float[] positions;
    private readonly float[] textureCoordinates;

    /// <summary>
    /// A face of triangles: x, y, z of each vertex (metres), three vertices a triangle; optionally u, v of each vertex.
    /// </summary>
    public HostFace(float[] positions, float[] textureCoordinates = null)
    {
      this.positions = positions;
      this.textureCoordinates = textureCoordinates;
    }

    public int TriangleCount => positions.Length / 9;

    public IEnumerable<float> Positions => positions;

    /// <summary>
    /// How each decal lies on this face.
    /// </summary>
    public Dictionary<Decal, FaceDecalProperties> DecalProperties { get; } = new Dictionary<Decal, FaceDecalProperties>();

    public object Feature { get; set; }

    private float[] Strips(Func<int, IEnumerable<float>> vertexValues)
    {
      var header = new[] { (float)TriangleCount }.Concat(Enumerable.Repeat(3f, TriangleCount)).Select(AsIntBits);
      return header.Concat(Enumerable.Range(0, TriangleCount * 3).SelectMany(vertexValues)).ToArray();
    }

    private static float AsIntBits(float count)
    {
      return BitConverter.ToSingle(BitConverter.GetBytes((int)count), 0);
    }

    public object GetTessTriStrips(bool NoConversion)
    {
      return Strips(v => positions.Skip(v * 3).Take(3));
    }

    public object GetTessTriStripNorms()
    {
      return Strips(v =>
      {
        var t = v / 3 * 9;
        float[] a = { positions[t + 3] - positions[t], positions[t + 4] - positions[t + 1], positions[t + 5] - positions[t + 2] };
        float[] b = { positions[t + 6] - positions[t], positions[t + 7] - positions[t + 1], positions[t + 8] - positions[t + 2] };
        float[] n = { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
        var length = (float)Math.Sqrt(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]);
        return n.Select(c => length > 0 ? c / length : 0f);
      });
    }

    public object GetTessTriStripTextures()
    {
      return textureCoordinates == null ? null : Strips(v => textureCoordinates.Skip(v * 2).Take(2));
    }

    public bool HasTextureCoordinates()
    {
      return textureCoordinates != null;
    }

    public Texture GetTexture(string ConfigurationName)
    {
      return null;
    }

    public object GetFeature()
    {
      return Feature;
    }

    public int IGetDecalProperties(Decal Decal, ref FaceDecalProperties FaceDecalProperties)
    {
      DecalProperties.TryGetValue(Decal, out FaceDecalProperties);
      return FaceDecalProperties != null ? 1 : 0;
    }

    public dynamic GetAllAssemblyDecalProperties()
    {
      return null;
    }
  }
}
