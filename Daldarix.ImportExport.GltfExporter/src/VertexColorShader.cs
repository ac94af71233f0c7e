/*
 * Writes per-vertex colors into the first geometry layer of a mesh by calling a virtual shading
 * hook with each vertex position and normal. Render calls Initialize once and prepares the color
 * list. It then runs DoShading over all vertices with Parallel.For, either replacing each color or
 * multiplying the existing one by the result. The base hook returns opaque black, so subclasses
 * supply the shading, and their overrides run concurrently.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.ImportExport.GltfExporter
{
    public class VertexColorShader
    {
        protected Matrix34 mObjectToWorld = Matrix34.Identity;
        private MeshData mData;
        public bool mOverwrite;
        public bool mCreateIfNotExisting = true;

        public VertexColorShader(MeshData data, Matrix34 objectToWorld)
        {
            this.mData = data;
            this.mObjectToWorld = objectToWorld;
        }

        public void Render()
        {
            if (this.mData.GeometryLayerData != null && this.mData.GeometryLayerData.Count > 0)
            {
                this.Initialize();

                GeometryLayerData geom = this.mData.GeometryLayerData[0];

                // This stays true only when the layer already has exactly one color per vertex;
                // false means the list is refilled with opaque white first.
                bool needToGenerateVertexColors = true;

                // Handle boolean cases.
                if (geom.VertexColors == null)
                {
                    if (!this.mCreateIfNotExisting)
                    {
                        return;
                    }

                    // A new layer starts with an empty list, so it takes the refill path below.
                    geom.VertexColors = new LayerElementData<Float4>(LayerMappingModeType.None, LayerReferenceModeType.Direct);
                    needToGenerateVertexColors = false;
                }

                if (geom.VertexColors.Data.Count != this.mData.Vertices.Count)
                {
                    geom.VertexColors.Data.Clear();
                    geom.VertexColors.Data.Capacity = this.mData.Vertices.Count;
                    needToGenerateVertexColors = false;
                }

                // populate the vertex color values if unset.
                if (!needToGenerateVertexColors)
                {
                    for (int i = 0; i < this.mData.Vertices.Count; ++i)
                    {
                        geom.VertexColors.Data.Add(new Float4(1, 1, 1, 1));
                    }
                }

                // Perform the vertex coloring.
                Parallel.For(0, this.mData.Vertices.Count,
                (int i, ParallelLoopState state) =>
                {
                    // Each iteration writes only slot i. Normals.Data must hold at least one entry
                    // per vertex, and the normal is normalized before shading.
                    if (this.mOverwrite)
                    {
                        geom.VertexColors.Data[i] = this.DoShading(this.mData.Vertices[i].XYZ,
                            geom.Normals.Data[i].XYZ.Normalized(), i).ToFloat4();
                    }
                    else
                    {
                        geom.VertexColors.Data[i] = geom.VertexColors.Data[i] *
                            this.DoShading(this.mData.Vertices[i].XYZ,
                                geom.Normals.Data[i].XYZ.Normalized(), i).ToFloat4();
                    }
                });
            }
        }

        public virtual ShaderFloat4 DoShading(Float3 p, Float3 n, int vertexIndex)
        {
            return new ShaderFloat4();
        }

        public virtual void Initialize()
        {
            // no-op.
        }

        protected Float3 refract(Float3 I, Float3 N, float eta)
        {
            Float3 r = Float3.Origin;
            float tmp = 1 - eta * eta * (1 - Float3.Dot(N, I) * Float3.Dot(N, I));
            if (tmp >= 0)
            {
                r = I * eta - N * (Float3.Dot(N, I) * eta + (float)Math.Sqrt(tmp));
            }

            return r;
        }

        /// <summary>
        /// Takes the fractional part toward negative infinity, so fract(-0.25) is 0.75, not -0.25.
        /// </summary>
        protected float fract(float v)
        {
            return v - (float)Math.Floor(v);
        }

        protected Float3 fract(Float3 v)
        {
            return new Float3(v.X - (float)Math.Floor(v.X),
                v.Y - (float)Math.Floor(v.Y),
                v.Z - (float)Math.Floor(v.Z));
        }

        protected Float3 sin(Float3 v)
        {
            return new Float3((float)Math.Sin(v.X),
                (float)Math.Sin(v.Y),
                (float)Math.Sin(v.Z));
        }
    }
}
