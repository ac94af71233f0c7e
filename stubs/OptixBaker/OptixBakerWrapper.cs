// Stand-in for the native OptiX light baker (Optix.cx, not served): it traces no rays; every point comes back unoccluded (ambient occlusion 1) with zero spherical-harmonic transfer, in the sizes the callers read.
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Lightbaking.Optix.cx
{
    public class OptixBakerWrapper : IDisposable
    {
        private const int ShCoefficientCount = 9;

        public OptixBakerWrapper(bool useGpu, ulong optixMemorySize, Float3[] positions, Int3[] indices)
        {
            if (positions == null)
            {
                throw new ArgumentNullException(nameof(positions));
            }
            if (indices == null)
            {
                throw new ArgumentNullException(nameof(indices));
            }
        }

        public void bakeAO(bool useGpu, int optixMemorySize, Float3[] vertices, Float3[] normals, out float[] transfer, out float[] ucoeffs, ProgressTask prog)
        {
            transfer = new float[vertices.Length];
            ucoeffs = new float[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                transfer[i] = 1f;
                ucoeffs[i] = 1f;
            }
            if (prog != null)
            {
                prog.SetProgress(1f);
            }
        }

        public void bakeSH(bool useGpu, int optixMemorySize, Float3[] vertices, Float3[] normals, out float[][] transfer, out float[][] ucoeffs, ProgressTask prog)
        {
            transfer = new float[vertices.Length][];
            ucoeffs = new float[vertices.Length][];
            for (int i = 0; i < vertices.Length; i++)
            {
                transfer[i] = new float[ShCoefficientCount];
                ucoeffs[i] = new float[ShCoefficientCount];
            }
            if (prog != null)
            {
                prog.SetProgress(1f);
            }
        }

        public void Dispose()
        {
        }
    }
}
