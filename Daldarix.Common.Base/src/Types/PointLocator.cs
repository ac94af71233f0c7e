/*
 * Spatial grid that splits an axis-aligned box into n×n×n bins and files vertex indices into the
 * bin holding each vertex. The constructor picks n from the vertex count and builds every bin up
 * front. AddPoint then maps a position to a bin using stored inverse widths. Bins sit in a flat
 * list with x varying fastest, then y, then z. The index helpers convert between that linear index
 * and per-axis indices or test whether a bin lies on a face of the grid. CheckVertexMatching
 * compares two positions within a distance tolerance.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Base.Types
{
    public class PointLocator
    {
        /// <summary>
        /// A box's bounds together with the indices (not positions) of the vertices filed into it.
        /// </summary>
        public class Bin
        {
            List<int> points;
            float xmin;
            float xmax;
            float ymin;
            float ymax;
            float zmin;
            float zmax;

            public List<int> Points
            {
                get { return points; }
                set { points = value; }
            }
            public float Xmin
            {
                get { return xmin; }
                set { xmin = value; }
            }
            public float Xmax
            {
                get { return xmax; }
                set { xmax = value; }
            }
            public float Ymin
            {
                get { return ymin; }
                set { ymin = value; }
            }
            public float Ymax
            {
                get { return ymax; }
                set { ymax = value; }
            }
            public float Zmin
            {
                get { return zmin; }
                set { zmin = value; }
            }
            public float Zmax
            {
                get { return zmax; }
                set { zmax = value; }
            }

            public Bin()
            {
                points = new List<int>();
            }
        }

        List<Bin> bins;

        float xwidthinv;
        float ywidthinv;
        float zwidthinv;
        int numaxisbins;

        Float3 bboxmin;
        Float3 bboxmax;

        public PointLocator(int numverts, Float3 min, Float3 max)
        {
            // n is the integer part of the cube root of numverts, plus one, giving roughly one
            // vertex per bin. For example, numverts 100 has cube root ≈4.64, so n=5 and there are
            // 125 bins.
            float numbinperaxis = (float)Math.Pow(numverts, 1.0 / 3.0);
            numaxisbins = ((int)numbinperaxis) + 1;
            // Sets capacity only. The bins themselves are added by InitializeBins.
            bins = new List<Bin>(numaxisbins * numaxisbins * numaxisbins);
            InitializeBins(min, max);
        }
        private void InitializeBins(Float3 min, Float3 max)
        {
            bboxmin = min;
            bboxmax = max;
            // The small padding keeps each width above zero even when the box is flat along an
            // axis, so the inverse widths stay finite.
            float xwidth = (bboxmax.X - bboxmin.X + 0.00004f) / numaxisbins;
            float ywidth = (bboxmax.Y - bboxmin.Y + 0.00004f) / numaxisbins;
            float zwidth = (bboxmax.Z - bboxmin.Z + 0.00004f) / numaxisbins;
            float xmin = bboxmin.X;
            float ymin = bboxmin.Y;
            float zmin = bboxmin.Z;
            for (int zaxis = 0; zaxis < numaxisbins; ++zaxis)
            {
                for (int yaxis = 0; yaxis < numaxisbins; ++yaxis)
                {
                    // x is the innermost loop, so bins are appended in the same order
                    // GetBinLinearIndex computes.
                    for (int xaxis = 0; xaxis < numaxisbins; ++xaxis)
                    {
                        Bin bin = new Bin();
                        bin.Xmin = xmin;
                        // Xmin is accumulated, so each bin's Xmax equals the next bin's Xmin.
                        xmin += xwidth;
                        bin.Xmax = xmin;
                        bin.Ymin = ymin;
                        bin.Ymax = ymin + ywidth;
                        bin.Zmin = zmin;
                        bin.Zmax = zmin + zwidth;
                        bins.Add(bin);
                    }
                    // Restart x for each new row. y is restarted in the same way for each new z
                    // layer.
                    xmin = bboxmin.X;
                    ymin += ywidth;
                }
                ymin = bboxmin.Y;
                zmin += zwidth;
            }
            xwidthinv = 1.0f / xwidth;
            ywidthinv = 1.0f / ywidth;
            zwidthinv = 1.0f / zwidth;
        }

        public List<Bin> Bins
        {
            get { return bins; }
            set { bins = value; }
        }

        public void AddPoint(Float3 vert, int vertindex)
        {
            // Multiplying by the inverse width and truncating gives the bin number. Example: box
            // min x 0, width 0.5, vertex x 1.2 gives 2.4, so bin 2.
            int xindex = (int)((vert.X - bboxmin.X) * xwidthinv);
            int yindex = (int)((vert.Y - bboxmin.Y) * ywidthinv);
            int zindex = (int)((vert.Z - bboxmin.Z) * zwidthinv);
            // Only the upper end is clamped, so a vertex at or past the box maximum lands in the
            // last bin.
            if (xindex >= numaxisbins) xindex = numaxisbins-1;
            if (yindex >= numaxisbins) yindex = numaxisbins-1;
            if (zindex >= numaxisbins) zindex = numaxisbins-1;

            bins[xindex + yindex * numaxisbins + zindex * numaxisbins * numaxisbins].Points.Add(vertindex);

        }

        internal bool CheckVertexMatching(Float3 thisvert, Float3 thatvert, float epsilon)
        {
            float dist = Float3.Distance(thisvert, thatvert);
            // The tolerance is inclusive: a distance exactly equal to epsilon counts as a match.
            return (dist <= epsilon);
        }

        public List<Bin> GetCompareBins(int index, Float3 vert, List<Bin> comparebins)
        {
            // The caller's list is cleared and reused. It ends up holding only the bin at index,
            // and vert plays no part in the result.
            comparebins.Clear();

            int xindex = GetBinXIndex(index);
            int yindex = GetBinYIndex(index);
            int zindex = GetBinZIndex(index);

            comparebins.Add(bins[GetBinLinearIndex(xindex, yindex, zindex)]);

            return comparebins;
        }

        internal bool TestMaxMinBin(int index)
        {
            // True when index lies outside 0..n-1.
            int clampindex = Math.Min(numaxisbins - 1, index);
            clampindex = Math.Max(0, clampindex);
            return index != clampindex;
        }

        /// <summary>
        /// Example with n=5 and index 37: x=2, y=(37/5)%5=2, z=37/25=1, and 2+2·5+1·25 gives back
        /// 37.
        /// </summary>
        internal int GetBinXIndex(int index)
        {
            return index % numaxisbins;
        }
        internal int GetBinYIndex(int index)
        {
            return (index/ numaxisbins) % numaxisbins;
        }
        internal int GetBinZIndex(int index)
        {
            return (index/ (numaxisbins * numaxisbins) ) % numaxisbins;
        }
        internal int GetBinLinearIndex(int xindex, int yindex, int zindex)
        {
            return xindex + yindex * numaxisbins + zindex * numaxisbins * numaxisbins;
        }

        internal bool IsXMinBin(int index)
        {
            if (index % numaxisbins == 0) return true;
            return false;
        }

        internal bool IsXMaxBin(int index)
        {
            if ((index % numaxisbins) == (numaxisbins - 1))
                return true;
            return false;
        }

        public bool IsYMinBin(int index)
        {

            // The first n slots of an n*n layer are the y=0 row.
            if (index % (numaxisbins * numaxisbins) < numaxisbins) return true;
            return false;
        }

        internal bool IsYMaxBin(int index)
        {

            // Likewise the last n slots of a layer are the y=n-1 row.
            if ((index % (numaxisbins * numaxisbins)) >= (numaxisbins * numaxisbins - numaxisbins))
                return true;
            return false;
        }

        internal bool IsZMinBin(int index)
        {
            // The first n*n entries form the z=0 layer.
            if (index >= 0 && index < (numaxisbins * numaxisbins))
                return true;
            return false;
        }

        internal bool IsZMaxBin(int index)
        {

            if (index >= (numaxisbins * numaxisbins * numaxisbins - (numaxisbins * numaxisbins))
                && index < (numaxisbins * numaxisbins * numaxisbins))
                return true;
            return false;
        }
    }
}
