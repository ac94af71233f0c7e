/*
 * Approximates a Gaussian blur of float channels with three successive box blurs, each a
 * horizontal then a vertical running-sum pass. Channels are row-major width by height planes.
 * BlurSingleChannel ping-pongs between a new target array and the caller's source array, which
 * gets overwritten, and BlurChannelsParallel blurs each channel in its own parallel iteration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Daldarix.Common.Image
{
    /// <summary>
    /// Efficient Gaussian implementation.
    /// </summary>
    public static class GaussianFilter
    {
        public static float[][] BlurChannelsParallel(IList<float[]> sourceChannels, int width, int height, int radius)
        {
            float[][] targetChannels = new float[sourceChannels.Count][];

            Parallel.For(0, sourceChannels.Count, i =>
            {
                targetChannels[i] = BlurSingleChannel(sourceChannels[i], width, height, radius);
            });

            return targetChannels;
        }

        public static float[] BlurSingleChannel(float[] sourceChannel, int width, int height, int radius)
        {
            float[] target = new float[sourceChannel.Length];
            List<int> bxs = boxesForGauss(radius, 3);
            // Pass one ends in target, pass two ends in sourceChannel and pass three ends in
            // target again, which is why target is returned.
            boxBlur_4(sourceChannel, target, width, height, (bxs[0] - 1) / 2);
            boxBlur_4(target, sourceChannel, width, height, (bxs[1] - 1) / 2);
            boxBlur_4(sourceChannel, target, width, height, (bxs[2] - 1) / 2);
            return target;
        }

        private static List<int> boxesForGauss(int sigma, int n)  // standard deviation, number of boxes
        {
            // Integer arithmetic comes before the square root: sigma 3 and n 3 give 12*9/3+1 = 37,
            // sqrt 6.08, floor 6, made odd to 5, so the widths are 5 and 7.
            int wIdeal = (int)Math.Floor((float)Math.Sqrt(12 * sigma * sigma / n + 1));  // Ideal averaging filter width 
            if (wIdeal % 2 == 0)
            {
                wIdeal--;
            }
            int wl = wIdeal;
            int wu = wl + 2;

            // mIdeal is how many boxes get the lower width; for sigma 3 it is (108-75-60-9)/(-24)
            // = 1.5, giving sizes 5, 5, 7 and radii 2, 2, 3.
            float mIdeal = (float)(12 * sigma * sigma - n * wl * wl - 4 * n * wl - 3 * n) / (-4 * wl - 4);
            List<int> sizes = new List<int>();
            for (int i = 0; i < n; i++)
            {
                sizes.Add(i < mIdeal ? wl : wu);
            }

            return sizes;
        }

        private static void boxBlur_4(float[] scl, float[] tcl, int w, int h, int r)
        {
            // The copy feeds the horizontal pass, which writes into scl; the vertical pass then
            // leaves the result in tcl.
            for (var i = 0; i < scl.Length; i++)
            {
                tcl[i] = scl[i];
            }
            boxBlurH_4(tcl, scl, w, h, r);
            boxBlurT_4(scl, tcl, w, h, r);
        }

        private static void boxBlurH_4(float[] scl, float[] tcl, int w, int h, int r)
        {
            // Keeps a running mean over a 2r+1 window and pads past the row ends with the first
            // value fv and the last value lv; e.g. r 1 gives output 0 = (fv + s[0] + s[1]) / 3.
            // The first loops read up to index 2r, so rows should be wider than 2r.
            float iarr = 1f / (r + r + 1);
            for (int i = 0; i < h; i++)
            {
                int ti = i * w, li = ti, ri = ti + r;
                float fv = scl[ti], lv = scl[ti + w - 1];
                float val = (r + 1) * fv;
                for (int j = 0; j < r; j++)
                {
                    val += scl[ti + j];
                }
                for (int j = 0; j <= r; j++)
                {
                    val += scl[ri++] - fv;
                    tcl[ti++] = val * iarr;
                }

                for (int j = r + 1; j < w - r; j++)
                {
                    val += scl[ri++] - scl[li++];
                    tcl[ti++] = val * iarr;
                }
                for (int j = w - r; j < w; j++)
                {
                    val += lv - scl[li++];
                    tcl[ti++] = val * iarr;
                }
            }
        }


        private static void boxBlurT_4(float[] scl, float[] tcl, int w, int h, int r)
        {
            float iarr = 1f / (r + r + 1);
            for (int i = 0; i < w; i++)
            {
                // Works like the horizontal pass but steps by w down each column and pads with the
                // column's top and bottom values.
                int ti = i, li = ti, ri = ti + r * w;
                float fv = scl[ti], lv = scl[ti + w * (h - 1)];
                float val = (r + 1) * fv;
                for (int j = 0; j < r; j++)
                {
                    val += scl[ti + j * w];
                }
                for (int j = 0; j <= r; j++)
                {
                    val += scl[ri] - fv;
                    tcl[ti] = val * iarr;
                    ri += w;
                    ti += w;
                }
                for (int j = r + 1; j < h - r; j++)
                {
                    val += scl[ri] - scl[li];
                    tcl[ti] = val * iarr;
                    li += w;
                    ri += w;
                    ti += w;
                }
                for (int j = h - r; j < h; j++)
                {
                    val += lv - scl[li];
                    tcl[ti] = val * iarr;
                    li += w;
                    ti += w;
                }
            }
        }
    }
}
