/*
 * Turns a mesh's texture atlas into a set of baking points, one per texel, each holding an
 * interpolated surface position, normal and texel index. The constructor checks the mesh and seeds
 * BakePoints with any precomputed points. FillBakepointGaps then scans each face's atlas bounding
 * box, maps every texel back into the face through calcBaryCoords, and adds or replaces points in
 * the set.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.LorbeTra.Drawing.Pass;

namespace Daldarix.LorbeTra.Drawing.MapStorage
{
  public class BakePointGenerator
  {
    readonly IMesh mesh;
    readonly Int2 res;

    public HashSet<GeometryBakingPoint> BakePoints { get; private set; }

    public BakePointGenerator(IMesh mesh, Int2 res, IEnumerable<GeometryBakingPoint> precomputedBakePoints)
    {
      // Both checks run before any field is set. Normals must match vertices one to one because
      // faces index both lists with the same indices.
      if (!mesh.HasAtlas)
        throw new System.ArgumentException("The specified mesh does not have an atlas!");
      if (!mesh.HasNormals || mesh.Normals.Count != mesh.Vertices.Count)
        throw new System.ArgumentException("The mesh does not have the same number of normals as vertices!");

      this.mesh = mesh;
      this.res = res;

      this.BakePoints = new System.Collections.Generic.HashSet<GeometryBakingPoint>();

      // A null collection is allowed and leaves the set empty.
      if (precomputedBakePoints != null)
        this.BakePoints.UnionWith(precomputedBakePoints);
    }

    public void FillBakepointGaps(bool overwriteIfInsideTriangle)
    {
      // Iterate through each face of the mesh
      foreach (Int3 face in this.mesh.Faces)
      {
        // Get the mesh attributes for the vertices of this face
        Float2 atlasA = this.mesh.Atlas[face.X];
        Float2 atlasB = this.mesh.Atlas[face.Y];
        Float2 atlasC = this.mesh.Atlas[face.Z];
        Float3 vertA = this.mesh.Vertices[face.X];
        Float3 vertB = this.mesh.Vertices[face.Y];
        Float3 vertC = this.mesh.Vertices[face.Z];
        Float3 normA = this.mesh.Normals[face.X];
        Float3 normB = this.mesh.Normals[face.Y];
        Float3 normC = this.mesh.Normals[face.Z];

        // Access texel space for this face
        float p_right = Math.Max(atlasA.x, Math.Max(atlasB.x, atlasC.x));
        float p_left = Math.Min(atlasA.x, Math.Min(atlasB.x, atlasC.x));
        float p_top = Math.Max(atlasA.y, Math.Max(atlasB.y, atlasC.y));
        float p_bottom = Math.Min(atlasA.y, Math.Min(atlasB.y, atlasC.y));

        // The atlas box is scaled to texels and truncated, with both ends inclusive. With res.x
        // 256 and atlas x from 0.1 to 0.2, u runs from 25 through 51.
        for (int u = (int)(this.res.x * p_left); u <= (int)(this.res.x * p_right); ++u)
        {
          for (int v = (int)(this.res.y * p_bottom); v <= (int)(this.res.y * p_top); ++v)
          {
            // An atlas coordinate of 1.0 gives u or v equal to the resolution, one past the last
            // texel, so that texel is skipped.
            if (u < this.res.x && v < this.res.y)
            {
              // The texel's corner is mapped back, not its center. Texels in the box but outside
              // the face get negative weights, which extrapolate position and normal.
              Float2 texel = new Float2((float)u / (float)this.res.x, (float)v / (float)this.res.y);
              Float3 baryCoord = this.calcBaryCoords(texel, atlasA, atlasB, atlasC);

              GeometryBakingPoint point = new GeometryBakingPoint();
              point.Position = baryCoord.X * vertA + baryCoord.Y * vertB + baryCoord.Z * vertC;
              point.Normal = -baryCoord.X * normA + -baryCoord.Y * normB + -baryCoord.Z * normC;
              point.Texel = new Int2(u, v);

              // Y and Z may go down to -0.3, but their sum is capped at 1. Weights (0.5, 0.25,
              // 0.25) pass, while (-0.2, 0.6, 0.6) fail with a sum of 1.2.
              bool insideTriangle = (baryCoord.Y >= -0.3f && baryCoord.Z >= -0.3f && (baryCoord.Y + baryCoord.Z) <= 1.0f);

              // A texel already in the set is kept unless this face covers it and overwriting is
              // requested. Faces run in mesh order, so with overwriting the last covering face
              // wins.
              if (!this.BakePoints.Contains(point) || (insideTriangle && overwriteIfInsideTriangle))
              {
                // HashSet.Add ignores an element equal to one already present, so the old point
                // must be removed first.
                this.BakePoints.Remove(point);
                this.BakePoints.Add(point);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Solves p = a + v(b-a) + w(c-a) with dot products and returns (1-v-w, v, w). A zero-area
    /// atlas triangle makes denom zero, so the float divisions give infinities or NaN.
    /// </summary>
    private Float3 calcBaryCoords(Float2 p, Float2 a, Float2 b, Float2 c)
    {
      float u, v, w;

      Float2 v0 = b - a;
      Float2 v1 = c - a;
      Float2 v2 = p - a;

      float d00 = Float2.Dot(v0, v0);
      float d01 = Float2.Dot(v0, v1);
      float d11 = Float2.Dot(v1, v1);
      float d20 = Float2.Dot(v2, v0);
      float d21 = Float2.Dot(v2, v1);
      float denom = d00 * d11 - d01 * d01;
      v = (d11 * d20 - d01 * d21) / denom;
      w = (d00 * d21 - d01 * d20) / denom;
      u = 1.0f - v - w;

      return new Float3(u, v, w);
    }
  }

  #region GeometryBakingSourceCacheEntry
  public class GeometryBakingSourceCacheEntry
  {
    public Guid MeshID { get; set; }
    public GeometryBakingSourceData SourceData { get; set; }
  }
  #endregion

  #region GeometryBakingMapCacheEntry
  public class GeometryBakingMapCacheEntry
  {
    public GeometryBakingMaps Maps { get; set; }
    public bool Invalidated { get; set; }
    public Guid MapID { get; set; }
  }
    #endregion
}
