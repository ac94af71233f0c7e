/*
 * Fills a mapped destination that holds 4 bytes per pixel from CPU pixel data in one of several
 * packed formats. ConstructTexture picks a writer by the PixelFormats value and throws
 * NotImplementedException for any other value. Each writer steps through source rows at width
 * times its per-pixel element count and through destination rows at dataBox.RowPitch. Rows run in
 * parallel because each row writes a disjoint range. Every writer except Rgba_32F sets alpha to
 * 255; depth is normalized over its observed range, unit vectors are remapped from -1..1, and
 * object ids are coloured by hash.
 */
using Daldarix.Common.Interfaces.Raytrace;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = System.Buffer;
using System;
using System.Threading.Tasks;

namespace Daldarix.LorbeTra.Drawing.Low
{
    public static class TextureConstructionUtils
    {
        /// <summary>
        /// The destination must stay mapped for the whole call. data is read as height rows with no
        /// row padding, and dataStream is passed only to the depth writer.
        /// </summary>
        public static void ConstructTexture(IntPtr data, PixelFormats pixelFormat, Int32 width, Int32 height, Int32 componentsPerPixel,
            Int32 bytesPerComponent, DataBox dataBox, DataStream dataStream)
        {
            if (pixelFormat == PixelFormats.Rgb_8)
            {
                WriteRgb_8(data, width, height, componentsPerPixel, bytesPerComponent, dataBox);
            }
            else if (pixelFormat == PixelFormats.Rgba0_8)
            {
                WriteRgba0_8(data, width, height, dataBox);
            }
            else if (pixelFormat == PixelFormats.Scalar_32F)
            {
                WriteScalar_32F(data, width, height, dataBox);
            }
            else if (pixelFormat == PixelFormats.Depth_32F)
            {
                WriteDepth_32F(data, width, height, dataBox, dataStream);
            }
            else if (pixelFormat == PixelFormats.Vector3_32F)
            {
                WriteVector3_32F(data, width, height, dataBox);
            }
            else if (pixelFormat == PixelFormats.Unit3_32F)
            {
                WriteUnit3_32F(data, width, height, dataBox);
            }
            else if (pixelFormat == PixelFormats.ObjectId1_32Int)
            {
                WriteObjectId1_32Int(data, width, height, dataBox);
            }
            else if (pixelFormat == PixelFormats.Rgba_32F)
            {
                WriteRgba_32F(data, width, height, dataBox);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Four floats per source pixel become four bytes in the same channel order, alpha
        /// included, each through Colors.FloatToByte.
        /// </summary>
        private static unsafe void WriteRgba_32F(IntPtr data, Int32 width, Int32 height, DataBox dataBox)
        {
            Int32 srcRowLen = width * 4;
            Int32 dstRowLen = dataBox.RowPitch;
            Parallel.For(0, height, delegate(Int32 i)
            {
                // The offset is counted in Int32 units, which are 4 bytes like float. For width
                // 100, row 2 starts at element 800, which is byte 3200.
                float* a = (float*)((Int32*)data.ToPointer() + i * srcRowLen);
                byte* b = (byte*)dataBox.DataPointer.ToPointer() + i * dstRowLen;
                for (int j = 0; j < width; j++)
                {
                    b[j * 4] = Daldarix.Common.Base.Types.Colors.FloatToByte(a[j*4]);
                    b[j * 4 + 1] = Daldarix.Common.Base.Types.Colors.FloatToByte(a[j*4 + 1]);
                    b[j * 4 + 2] = Daldarix.Common.Base.Types.Colors.FloatToByte(a[j*4 + 2]);
                    b[j * 4 + 3] = Daldarix.Common.Base.Types.Colors.FloatToByte(a[j*4 + 3]);
                }
            });
        }

        /// <summary>
        /// The source has three floats per pixel and no alpha, so the row stride is width*3
        /// elements.
        /// </summary>
        private static unsafe void WriteVector3_32F(IntPtr data, Int32 width, Int32 height, DataBox dataBox)
        {
            Int32 srcRowLen = width * 3;
            Int32 dstRowLen = dataBox.RowPitch;
            Parallel.For(0, height, i =>
            {
                float* a = (float*)((Int32*)data.ToPointer() + i * srcRowLen);
                byte* b = (byte*)dataBox.DataPointer.ToPointer() + i * dstRowLen;
                for (int j = 0; j < width; j++)
                {
                    b[j * 4] = Daldarix.Common.Base.Types.Colors.FloatToByte(a[j * 3]);
                    b[j * 4 + 1] = Daldarix.Common.Base.Types.Colors.FloatToByte(a[j * 3 + 1]);
                    b[j * 4 + 2] = Daldarix.Common.Base.Types.Colors.FloatToByte(a[j * 3 + 2]);
                    b[j * 4 + 3] = 255;
                }
            });
        }

        private static unsafe void WriteDepth_32F(IntPtr data, Int32 width, Int32 height, DataBox dataBox, DataStream dataStream)
        {
            // Values at or above this threshold are skipped when measuring the depth range.
            const float infinite = 3.4028233e+33f;
            float minZ = infinite, maxZ = -infinite;
            for (int i = 0; i < height; i++)
            {
                dataStream.Seek(i * dataBox.RowPitch, System.IO.SeekOrigin.Begin);
                for (int j = 0; j < width; j++)
                {
                    float z = *((float*)((Int32*)data.ToPointer() + i * width + j));
                    if (z >= infinite) // discard infinite depth values
                    {
                        continue;
                    }
                    if (z > maxZ)
                    {
                        maxZ = z;
                    }
                    if (z < minZ)
                    {
                        minZ = z;
                    }
                }
            }
            // Example: minZ 2 and maxZ 10 give range 8, so z 6 maps to 0.5 before FloatToByte. A
            // flat image gives range 0 and an infinite invRange, but the branch below then avoids
            // it. If every sample was skipped, minZ stays above maxZ and the range is negative.
            float range = maxZ - minZ, invRange = 1.0f / range;
            const float fixedZMinMaxRangeLimit = 0.1f;

            Int32 srcRowLen = width;
            Int32 dstRowLen = dataBox.RowPitch;
            Parallel.For(0, height, i =>
            {
                float* a = (float*)((Int32*)data.ToPointer() + i * srcRowLen);
                byte* b = (byte*)dataBox.DataPointer.ToPointer() + i * dstRowLen;
                for (int j = 0; j < width; j++)
                {
                    // At a range of 0.1 or less, the offset from minZ is used unscaled: with range
                    // 0.05, z = minZ + 0.03 gives 0.03. Samples skipped in the first pass are
                    // still converted here.
                    byte ch = Daldarix.Common.Base.Types.Colors.FloatToByte((range <= fixedZMinMaxRangeLimit) ? a[j] - minZ : (a[j] - minZ) * invRange);
                    b[j * 4] = ch;
                    b[j * 4 + 1] = ch;
                    b[j * 4 + 2] = ch;
                    b[j * 4 + 3] = 255;
                }
            });
        }

        /// <summary>
        /// The same grey replication as the depth writer, but the float goes to FloatToByte with no
        /// normalization.
        /// </summary>
        private static unsafe void WriteScalar_32F(IntPtr data, Int32 width, Int32 height, DataBox dataBox)
        {
            Int32 srcRowLen = width;
            Int32 dstRowLen = dataBox.RowPitch;
            Parallel.For(0, height, i =>
            {
                float* a = (float*)((Int32*)data.ToPointer() + i * srcRowLen);
                byte* b = (byte*)dataBox.DataPointer.ToPointer() + i * dstRowLen;
                for (int j = 0; j < width; j++)
                {
                    byte ch = Daldarix.Common.Base.Types.Colors.FloatToByte(a[j]);
                    b[j * 4] = ch;
                    b[j * 4 + 1] = ch;
                    b[j * 4 + 2] = ch;
                    b[j * 4 + 3] = 255;
                }
            });
        }

        /// <summary>
        /// Each packed three-byte source pixel is widened to four bytes with alpha set to 255.
        /// </summary>
        private static unsafe void WriteRgb_8(IntPtr data, Int32 width, Int32 height, Int32 componentsPerPixel, Int32 bytesPerComponent, DataBox dataBox)
        {
            // The source row is width*3 bytes; destination rows are RowPitch apart, which may
            // exceed width*4.
            Int32 srcRowLen = width * 3;
            Int32 dstRowLen = dataBox.RowPitch;
            Parallel.For(0, height, i =>
            {
                byte* a = (byte*)data.ToPointer() + i * srcRowLen;
                byte* b = (byte*)dataBox.DataPointer.ToPointer() + i * dstRowLen;
                for (int j = 0; j < width; j++)
                {
                    b[j * 4] = a[j * 3];
                    b[j * 4 + 1] = a[j * 3 + 1];
                    b[j * 4 + 2] = a[j * 3 + 2];
                    b[j * 4 + 3] = 255;
                }
            });
        }

        /// <summary>
        /// The four source bytes per pixel are copied in order, with the fourth replaced by 255.
        /// </summary>
        private static unsafe void WriteRgba0_8(IntPtr data, Int32 width, Int32 height, DataBox dataBox)
        {
            Int32 srcRowLen = width * 4;
            Int32 dstRowLen = dataBox.RowPitch;
            Parallel.For(0, height, i =>
            {
                byte* a = (byte*)data.ToPointer() + i * srcRowLen;
                byte* b = (byte*)dataBox.DataPointer.ToPointer() + i * dstRowLen;
                for (int j = 0; j < width; j++)
                {
                    b[j * 4] = a[j * 4];
                    b[j * 4 + 1] = a[j * 4 + 1];
                    b[j * 4 + 2] = a[j * 4 + 2];
                    b[j * 4 + 3] = 255;
                }
            });
        }

        /// <summary>
        /// Id 0 is written as opaque black; every other id gets a colour derived from its hash.
        /// </summary>
        private static unsafe void WriteObjectId1_32Int(IntPtr data, Int32 width, Int32 height, DataBox dataBox)
        {
            Int32 srcRowLen = width;
            Int32 dstRowLen = dataBox.RowPitch;
            Parallel.For(0, height, i =>
            {
                UInt32* a = (UInt32*)((Int32*)data.ToPointer() + i * srcRowLen);
                byte* b = (byte*)dataBox.DataPointer.ToPointer() + i * dstRowLen;
                for (int j = 0; j < width; j++)
                {
                    UInt32 id = a[j];
                    if (id == 0)
                    {
                        // background
                        b[j * 4] = 0;
                        b[j * 4 + 1] = 0;
                        b[j * 4 + 2] = 0;
                        b[j * 4 + 3] = 255;
                    }
                    else
                    {
                        // Hashing makes consecutive ids get unrelated colours, and the same id
                        // gets the same colour on every call. Only the low three bytes are used,
                        // so ids whose hashes differ only in the top byte share a colour.
                        UInt32 hashedId = WangHash(id);
                        b[j * 4] = (byte)(hashedId & 0xff);
                        b[j * 4 + 1] = (byte)((hashedId >> 8) & 0xff);
                        b[j * 4 + 2] = (byte)((hashedId >> 16) & 0xff);
                        b[j * 4 + 3] = 255;
                    }
                }
            });
        }

        /// <summary>
        /// Each component is remapped by FloatToUnitFloatChannel before FloatToByte, so -1..1
        /// ranges fill the byte range.
        /// </summary>
        private static unsafe void WriteUnit3_32F(IntPtr data, Int32 width, Int32 height, DataBox dataBox)
        {
            Int32 srcRowLen = width * 3;
            Int32 dstRowLen = dataBox.RowPitch;
            Parallel.For(0, height, i =>
            {
                float* a = (float*)((Int32*)data.ToPointer() + i * srcRowLen);
                byte* b = (byte*)dataBox.DataPointer.ToPointer() + i * dstRowLen;
                for (int j = 0; j < width; j++)
                {
                    b[j * 4] = Daldarix.Common.Base.Types.Colors.FloatToByte(FloatToUnitFloatChannel(a[j * 3]));
                    b[j * 4 + 1] = Daldarix.Common.Base.Types.Colors.FloatToByte(FloatToUnitFloatChannel(a[j * 3 + 1]));
                    b[j * 4 + 2] = Daldarix.Common.Base.Types.Colors.FloatToByte(FloatToUnitFloatChannel(a[j * 3 + 2]));
                    b[j * 4 + 3] = 255;
                }
            });
        }

        /// <summary>
        /// Six rounds of add or xor with shifts, all in uint arithmetic that wraps modulo 2^32 in
        /// the default unchecked context. It is a pure function of its input.
        /// </summary>
        internal static UInt32 WangHash(UInt32 a)
        {
            a = (a + 0x7ed55d16) + (a << 12);
            a = (a ^ 0xc761c23c) ^ (a >> 19);
            a = (a + 0x165667b1) + (a << 5);
            a = (a + 0xd3a2646c) ^ (a << 9);
            a = (a + 0xfd7046c5) + (a << 3);
            a = (a ^ 0xb55a4f09) ^ (a >> 16);
            return a;
        }

        /// <summary>
        /// Maps -1 to 0, 0 to 0.5 and 1 to 1. Inputs outside -1..1 land outside 0..1 and are left
        /// to FloatToByte.
        /// </summary>
        internal static float FloatToUnitFloatChannel(float channel)
        {
            return channel * 0.5f + 0.5f;
        }
    }
}
