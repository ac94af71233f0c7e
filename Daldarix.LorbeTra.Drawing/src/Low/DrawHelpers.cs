/*
 * Provides drawing helpers: a format-capability check against the device held by the injected
 * device context, plus static routines that decode half floats, scatter Poisson-disk samples,
 * evaluate a Gaussian weight and build Matrix34 frames for thin and camera-facing wide lines. Only
 * CanRenderTo uses instance state; the static methods need no instance.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.LorbeTra.Drawing.Low {
    public class DrawHelpers : Interfaces.IDrawHelpers {
        readonly Interfaces.IDeviceManager deviceManager;
        readonly IDeviceContext deviceContext;
        public DrawHelpers(Interfaces.IDeviceManager deviceManager, IDeviceContext deviceContext) {
            this.deviceManager = deviceManager;
            this.deviceContext = deviceContext;
        }

        /// <summary>
        /// Builds the required capability mask (render target, 2D texture and shader sampling, plus
        /// cube when cube is true) and returns true only if the device reports every one of those
        /// bits for the format; lacking any single bit gives false.
        /// </summary>
        public bool CanRenderTo(SharpDX.DXGI.Format format, bool cube) {
            SharpDX.Direct3D11.FormatSupport req = SharpDX.Direct3D11.FormatSupport.RenderTarget | SharpDX.Direct3D11.FormatSupport.Texture2D | SharpDX.Direct3D11.FormatSupport.ShaderSample;

            if(cube)
                req |= SharpDX.Direct3D11.FormatSupport.TextureCube;

            SharpDX.Direct3D11.FormatSupport res = deviceContext.Device.CheckFormatSupport(format);
            return (res & req) == req;
        }

        static public float FloatFromHalf(ushort bits) {
            return BitConverterHalf.ToSingle(bits);
        }

        /// <summary>
        /// Rejection sampling: each candidate is drawn uniformly from the square of half-width
        /// maxradius and kept only if it lies inside the disk and at least mindistance from every
        /// accepted point. The loop ends only once numsamples points are accepted, so a large
        /// mindistance relative to maxradius means many retries; numsamples of zero returns an
        /// empty array at once.
        /// </summary>
        static public Float2[] GetPoissonDisk(int numsamples, float maxradius, float mindistance) {
            Float2[] samples = new Float2[numsamples];

            int count = 0;
            Random r = new Random();
            while(count < numsamples) {
                Float2 p = new Float2((float)r.NextDouble() * maxradius * 2.0f - maxradius, (float)r.NextDouble() * maxradius * 2.0f - maxradius);
                if(p.Magnitude2() <= maxradius * maxradius) {
                    bool isfar = true;
                    for(int i = 0; i < count && isfar; i++) {
                        float dist2 = (p - samples[i]).Magnitude2();
                        if(dist2 < (mindistance * mindistance)) {
                            isfar = false;
                        }
                    }
                    if(isfar) {
                        samples[count] = p;
                        count++;
                    }
                }
            }

            return samples;
        }

        /// <summary>
        /// Computes exp(-(x²+y²)/(2·rho²)) scaled by 1/sqrt(2π·rho²); for x = y = 0 and rho = 1
        /// this is about 0.3989, and the weight falls as the squared distance grows.
        /// </summary>
        static public float GaussianDistribution(float x, float y, float rho) {
            float g = 1.0f / (float)Math.Sqrt(2.0f * Math.PI * rho * rho);
            g *= (float)Math.Exp(-(x * x + y * y) / (2 * rho * rho));

            return g;
        }

        /// <summary>
        /// Puts the start point in d and the whole start-to-end vector in c, zeroing a and b so
        /// only the third basis vector carries the segment; start (1,0,0) and end (1,0,4) give c =
        /// (0,0,4).
        /// </summary>
        static public Matrix34 GetLineDrawingMatrix(Float3 startline, Float3 endline) {
            Matrix34 line = Matrix34.Identity;
            line.d = startline;
            line.c = endline - startline;
            line.a = Float3.Origin;
            line.b = Float3.Origin;

            return line;
        }

        /// <summary>
        /// Centres the frame on the segment midpoint, with c the half-segment vector lengthened by
        /// 5%: start (0,0,0) and end (2,0,0) give d = (1,0,0) and c = (1.05,0,0). a is the unit
        /// direction perpendicular to both the line and the view toward cameraeye, scaled by
        /// thickness, and b is the unit cross of c and a.
        /// </summary>
        static public Matrix34 GetWideLineDrawingMatrix(Float3 startline, Float3 endline, Float3 cameraeye, float thickness) {
            Float3 lineorigin = (startline + endline) * 0.5f;

            Float3 lineextents = (endline - lineorigin) * 1.05f;
            Float3 z = lineextents.Normalize();
            Float3 v = (cameraeye - lineorigin).Normalize();
            Float3 y = v;
            // When cameraeye lies on the line's axis, z and y are parallel and this cross product
            // has zero length.
            Float3 x = Float3.Cross(z, y).Normalize();

            Matrix34 widelineworldm = Matrix34.Identity;
            widelineworldm.d = lineorigin;
            widelineworldm.c = lineextents;
            widelineworldm.a = x * thickness;
            widelineworldm.b = Float3.Cross(widelineworldm.c, x).Normalize();

            return widelineworldm;
        }
    }
}
