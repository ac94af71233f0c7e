/*
 * Lays out each triangle of a non-indexed mesh (three consecutive positions per triangle) as its
 * own piece inside a width×height pixel rectangle, and writes one UV per vertex.
 * tpPackWithFixedScaleIntoRect turns the scaled triangles into tp_triangle boxes built on their
 * longest edge and sorts them tallest first. It then places them row by row against two per-row
 * skylines kept in one int array: tp_wave_wash_up finds how far an edge must shift, and
 * tp_wave_surge raises the skyline after each placement. tpPackIntoRect calls it repeatedly to
 * find the largest scale at which every triangle fits.
 */
namespace Daldarix.ImportExport.GltfExporter
{
    using Daldarix.Exchange.Common.Types;
    using System;

    public static class GltfTrianglePacker
    {
        private static void Swap(ref int a, ref int b)
        {
            a = a ^ b;
            b = b ^ a;
            a = a ^ b;
        }

        /// <summary>
        /// In-place Hoare quicksort of the inclusive range elements[left..right] by CompareTo,
        /// pivoting on the middle element and recursing into the part left of j and the part right
        /// of i.
        /// </summary>
        private static void qsort(tp_triangle[] elements, int left, int right)
        {
            int i = left;
            int j = right;
            tp_triangle pivot = elements[(left + right) >> 1];
            do
            {
                while (elements[i].CompareTo(pivot) < 0)
                {
                    i++;
                }
                while (elements[j].CompareTo(pivot) > 0)
                {
                    j--;
                }
                if (i <= j)
                {
                    tp_triangle temp = elements[i];
                    elements[i] = elements[j];
                    elements[j] = temp;
                    i++;
                    j--;
                }
            }
            while (i <= j);
            if (left < j)
            {
                qsort(elements, left, j);
            }
            if (i < right)
            {
                qsort(elements, i, right);
            }
        }

        /// <summary>
        /// Walks a Bresenham line from (x0,y0) to (x1,y1), visiting every row between them. For
        /// each visited row it pushes wave[idx+row] out to the line's x: up to the larger value
        /// when right != 0, down to the smaller otherwise.
        /// </summary>
        private static void tp_wave_surge(ref int[] wave, int idx, int right, int x0, int y0, int x1, int y1)
        {
            int dx = Math.Abs(x1 - x0);
            int stepX = (x0 < x1) ? 1 : -1;
            int dy = Math.Abs(y1 - y0);
            int stepY = (y0 < y1) ? 1 : -1;
            int error = ((dx > dy) ? dx : -dy) / 2;
            while (true)
            {
                if (right != 0)
                {
                    wave[idx + y0] = (x0 > wave[idx + y0]) ? x0 : wave[idx + y0];
                }
                else
                {
                    wave[idx + y0] = (x0 < wave[idx + y0]) ? x0 : wave[idx + y0];
                }
                if ((x0 == x1) && (y0 == y1))
                {
                    return;
                }
                int previousError = error;
                if (previousError > -dx)
                {
                    error -= dy;
                    x0 += stepX;
                }
                if (previousError < dy)
                {
                    error += dx;
                    y0 += stepY;
                }
            }
        }

        /// <summary>
        /// Runs an edge from (0,y0) to (x1,y1) against a skyline and returns where the edge's start
        /// must sit so that, on each visited row and the rows within spacing of it, the edge is at
        /// or beyond the skyline; the offset only moves outward. E.g. wave = 10 on every row and x1
        /// = 3 returns 10.
        /// </summary>
        private static int tp_wave_wash_up(ref int[] wave, int idx, int right, int height, int y0, int x1, int y1, int spacing)
        {
            int x0 = 0;
            int dx = Math.Abs(x1 - x0);
            int stepX = (x0 < x1) ? 1 : -1;
            int dy = Math.Abs(y1 - y0);
            int stepY = (y0 < y1) ? 1 : -1;
            int error = ((dx > dy) ? dx : -dy) / 2;
            int offset = wave[idx + y0];
            do
            {
                int delta = (wave[idx + y0] - x0) - offset;
                for (int y = Math.Max(y0 - spacing, 0); y <= Math.Min(y0 + spacing, height - 1); y++)
                {
                    delta = (right != 0) ? Math.Max((wave[idx + y] - x0) - offset, delta) : Math.Min((wave[idx + y] - x0) - offset, delta);
                }
                if (((right != 0) && (delta > 0)) || ((right == 0) && (delta < 0)))
                {
                    offset += delta;
                }
                if ((x0 == x1) && (y0 == y1))
                {
                    break;
                }
                int previousError = error;
                if (previousError > -dx)
                {
                    error -= dy;
                    x0 += stepX;
                }
                if (previousError < dy)
                {
                    error += dx;
                    y0 += stepY;
                }
            }
            while (true);
            return offset;
        }

        /// <summary>
        /// Places triangles at the given scale and, when outUVs is not null, writes the placed
        /// ones' UVs at their original vertex indices, so outUVs needs positions.Length entries.
        /// Stops at the first triangle that cannot be placed and returns three times the number
        /// placed.
        /// </summary>
        public static int tpPackWithFixedScaleIntoRect(Float3[] positions, float scale3Dto2D, int width, int height, int border, int spacing, ref Float2[] outUVs)
        {
            int vertexCount = positions.Length;
            int triangleCount = vertexCount / 3;
            tp_triangle[] triangles = new tp_triangle[triangleCount];
            for (int i = 0; i < triangleCount; i++)
            {
                Float3[] corners = new Float3[] { Float3.Scale(positions[i * 3], scale3Dto2D), Float3.Scale(positions[(i * 3) + 1], scale3Dto2D), Float3.Scale(positions[(i * 3) + 2], scale3Dto2D) };
                Float3[] edges = new Float3[3];
                edges[0] = corners[1] - corners[0];
                edges[1] = corners[2] - corners[1];
                edges[2] = corners[0] - corners[2];
                float[] lengthsSquared = new float[] { edges[0].MagnitudeSquared(), edges[1].MagnitudeSquared(), edges[2].MagnitudeSquared() };
                int longest;
                float longestSquared = lengthsSquared[0];
                longest = 0;
                if (lengthsSquared[1] > longestSquared)
                {
                    longestSquared = lengthsSquared[1];
                    longest = 1;
                }
                if (lengthsSquared[2] > longestSquared)
                {
                    longestSquared = lengthsSquared[2];
                    longest = 2;
                }
                // The base runs from corner longest to corner longest+1, and the third corner is
                // the apex. apexOffset is the distance from corner longest+1 to the apex's foot on
                // the base. E.g. corners (0,0,0), (3,0,0), (0,4,0): longest = 1 (length 5),
                // apexOffset = 3.2, apexHeight = 2.4, so w = 5, x = 4, h = 3, Aindex = 1.
                int next = (longest + 1) % 3;
                float baseLength = (float)Math.Sqrt(longestSquared);
                float apexOffset = -Float3.Dot(edges[longest], edges[next]) / baseLength;
                float apexHeight = (edges[longest] + edges[next] - Float3.Scale(edges[longest].Normalized(), baseLength - apexOffset)).Magnitude();
                triangles[i] = new tp_triangle();
                triangles[i].Aindex = (i * 3) + longest;
                triangles[i].w = (int)Math.Ceiling(baseLength);
                triangles[i].x = (int)Math.Ceiling(apexOffset);
                triangles[i].h = (int)Math.Ceiling(apexHeight);
                triangles[i].hflip = 0;
            }
            qsort(triangles, 0, triangles.Length - 1);
            Float2 pixelToUV = new Float2(1f / width, 1f / height);
            // The two skylines share wave: entries 0..height-1 hold the leftmost taken column per
            // row, starting at width-1, and entries height..2·height-1 hold the rightmost,
            // starting at border.
            int[] wave = new int[height << 1];
            int rightWave = height;
            for (int y = 0; y < height; y++)
            {
                wave[y] = width - 1;
                wave[rightWave + y] = border;
            }
            int pass = 0;
            int rowY = border;
            int rowHeight = triangles[0].h;
            int rowFlip = 0;
            int index;
            for (index = 0; index < (vertexCount / 3); index++)
            {
                tp_triangle triangle = triangles[index];
                int baseY = 0;
                int apexY = 0;
                int placedX = 0;
                int[] candidates = new int[2];
                bool outOfSpace = false;
                while (true)
                {
                    if ((rowY + rowHeight) >= height)
                    {
                        outOfSpace = true;
                        break;
                    }
                    // rowFlip alternates with each placed triangle. When it is clear the base lies
                    // on rowY with the apex h rows further; when set the base lies on the row's
                    // last line with the apex h rows before it, so neighbouring slanted edges
                    // nest.
                    int top = (rowFlip != 0) ? ((rowY + rowHeight) - triangle.h) : rowY;
                    baseY = (rowFlip != 0) ? (top + triangle.h) : top;
                    apexY = (rowFlip != 0) ? top : (top + triangle.h);
                    int flip = index & 1;
                    // Passes 0–2 fill rows from the left, pushing the left edge (base start to
                    // apex) against the right skyline. Passes 3 and 4 fill from the right against
                    // the left skyline, and pass 5 gives up.
                    if (pass < 3)
                    {
                        candidates[0] = tp_wave_wash_up(ref wave, rightWave, 1, height, baseY, triangle.x, apexY, spacing);
                        candidates[1] = tp_wave_wash_up(ref wave, rightWave, 1, height, baseY, triangle.w - triangle.x, apexY, spacing);
                    }
                    else
                    {
                        if (pass >= 5)
                        {
                            outOfSpace = true;
                            break;
                        }
                        // Here the right edge, from the base end toward the apex, is fitted;
                        // subtracting w turns the base end's x into the base start's, and the
                        // extra 1 moves it one more column left.
                        candidates[0] = tp_wave_wash_up(ref wave, 0, 0, height, baseY, -(triangle.w - triangle.x), apexY, spacing) - triangle.w;
                        candidates[0]--;
                        candidates[1] = tp_wave_wash_up(ref wave, 0, 0, height, baseY, -triangle.x, apexY, spacing) - triangle.w;
                        candidates[1]--;
                    }
                    // The candidates were taken before this mirror, so candidates[flip] always
                    // matches the x left in triangle, even though each retry mirrors again; hflip
                    // keeps the net mirroring for the UV step.
                    triangle.x = (flip != 0) ? (triangle.w - triangle.x) : triangle.x;
                    triangle.hflip ^= flip;
                    placedX = candidates[flip];
                    if ((((placedX + triangle.w) + border) < width) && (placedX >= border))
                    {
                        break;
                    }
                    // A new row starts spacing+1 past the old one and takes the current triangle's
                    // height, which the sort keeps no taller than the earlier ones.
                    rowY += (rowHeight + spacing) + 1;
                    rowHeight = triangle.h;
                    if ((rowY + rowHeight) >= (height - border))
                    {
                        pass++;
                        rowY = border;
                    }
                }
                if (outOfSpace)
                {
                    break;
                }
                // Both skylines are raised along the placed triangle's slanted edges, padded
                // outward by spacing+1 pixels, on the rows from baseY to apexY.
                tp_wave_surge(ref wave, 0, 0, (placedX - spacing) - 1, baseY, ((placedX + triangle.x) - spacing) - 1, apexY);
                tp_wave_surge(ref wave, rightWave, 1, ((placedX + triangle.w) + spacing) + 1, baseY, ((placedX + triangle.x) + spacing) + 1, apexY);
                if (outUVs != null)
                {
                    // The Aindex corner goes to x = w, the next corner to x = 0 and the third
                    // corner is the apex at x; with hflip the two base corners trade places. Pixel
                    // positions become UVs by dividing by width and height.
                    int first = triangle.Aindex - (triangle.Aindex % 3);
                    int baseEnd = triangle.Aindex;
                    int baseStart = first + ((triangle.Aindex + 1) % 3);
                    int apex = first + ((triangle.Aindex + 2) % 3);
                    if (triangle.hflip != 0)
                    {
                        Swap(ref baseEnd, ref baseStart);
                    }
                    outUVs[baseEnd] = Float2.Scale(new Float2((float)(placedX + triangle.w), (float)baseY), pixelToUV);
                    outUVs[baseStart] = Float2.Scale(new Float2((float)placedX, (float)baseY), pixelToUV);
                    outUVs[apex] = Float2.Scale(new Float2((float)(placedX + triangle.x), (float)apexY), pixelToUV);
                }
                rowFlip = ~rowFlip;
            }
            return (index * 3);
        }

        /// <summary>
        /// Searches for the largest scale at which every triangle is placed. On success it stores
        /// that scale in outScale3Dto2D, repacks into outUVs and returns true; otherwise it returns
        /// false and leaves both outputs as they were.
        /// </summary>
        public static bool tpPackIntoRect(Float3[] positions, int width, int height, int border, int spacing, ref Float2[] outUVs, ref float outScale3Dto2D)
        {
            Float2[] uvs = null;
            int vertexCount = positions.Length;
            float scale3Dto2D = 1f;
            int packed = tpPackWithFixedScaleIntoRect(positions, scale3Dto2D, width, height, border, spacing, ref uvs);
            bool fitsAtStart = packed >= vertexCount;
            float bestScale = 0f;
            float factor = 0.5f;
            // If scale 1 fits, the scale doubles until packing fails and the last fitting value
            // becomes bestScale. E.g. 1 and 2 fit but 4 fails: bestScale = 2, and refining shrinks
            // from 4 by 0.75.
            if (fitsAtStart)
            {
                while (packed >= vertexCount)
                {
                    scale3Dto2D *= 2f;
                    packed = tpPackWithFixedScaleIntoRect(positions, scale3Dto2D, width, height, border, spacing, ref uvs);
                }
                bestScale = scale3Dto2D / 2f;
                factor = 0.75f;
            }
            // Each pass shrinks by factor up to twice. On a fit it records bestScale, steps back
            // one factor and moves factor halfway to 1 (0.75, 0.875, …); zeroing packed makes the
            // next pass shrink again. If scale 1 did not fit, factor stays 0.5.
            for (int pass = 0; pass < 16; pass++)
            {
                for (int tries = 0; (packed < vertexCount) && (tries < 2); tries++)
                {
                    scale3Dto2D *= factor;
                    packed = tpPackWithFixedScaleIntoRect(positions, scale3Dto2D, width, height, border, spacing, ref uvs);
                }
                if (packed >= vertexCount)
                {
                    packed = 0;
                    bestScale = scale3Dto2D;
                    scale3Dto2D /= factor;
                    factor = (factor + 1f) * 0.5f;
                }
            }
            // The trial packs passed the null local uvs and so wrote no UVs; only this repack at
            // bestScale fills outUVs.
            if (bestScale > 0f)
            {
                outScale3Dto2D = bestScale;
                packed = tpPackWithFixedScaleIntoRect(positions, bestScale, width, height, border, spacing, ref outUVs);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pixel box for one triangle: a base of width w, an apex x pixels along the base from the
        /// base start and h pixels off it. Aindex is the vertex placed at the base's far end, and
        /// hflip is nonzero when the shape is mirrored.
        /// </summary>
        public class tp_triangle : IComparable<GltfTrianglePacker.tp_triangle>
        {
            public int Aindex;
            public int h;
            public int hflip;
            public int w;
            public int x;

            /// <summary>
            /// Sorts by descending h, then descending w, e.g. h = 5 comes before h = 3; equal h and
            /// w compare as 0.
            /// </summary>
            public int CompareTo(GltfTrianglePacker.tp_triangle eb)
            {
                int difference = eb.h - this.h;
                if (difference == 0)
                {
                    return (eb.w - this.w);
                }
                return difference;
            }
        }
    }
}
