// Stand-in for SlimDX (not served): a spherical-harmonic coefficient vector; its rotation is done by the native D3DX library, which is not here.
using System;
using SharpDX;

namespace SlimDX
{
    public class SHVector
    {
        public SHVector(int order, float[] coefficients)
        {
            Coefficients = coefficients;
        }

        public float[] Coefficients { get; }

        public float this[int index]
        {
            get { return Coefficients[index]; }
        }

        public static SHVector Rotate(SHVector vector, Matrix rotation)
        {
            throw new NotSupportedException("Spherical-harmonic rotation needs the native D3DX library.");
        }
    }
}
