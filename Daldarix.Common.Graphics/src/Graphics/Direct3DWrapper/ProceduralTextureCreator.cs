/*
 * Builds Direct3D 11 textures from procedural descriptions: flat colors, checkerboards, white
 * noise, edge masks, color ramps, light-point environment maps, cube-map solid-angle tables and
 * sun-sky environment maps. GenerateProcedural runs on the device thread and picks a private
 * generator by ProceduralTextureType. Most generators fill a SharpDX DataStream laid out for the
 * chosen pixel format and hand it as initial data to a new texture, then wrap that texture in an
 * adapter. The sun-sky generator uses one static SkyBuilder: SetSettings must run before its
 * properties are read or GenerateDataHDR is called. It then either runs compute passes through
 * services from the adapter context, or fills float rows on pool threads and packs each pixel as
 * RGBE into R9G9B9E5_Sharedexp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Graphics.SunSky;
using Daldarix.Common.Interfaces;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Image.TextureImageConversion;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Color3 = Daldarix.Common.Base.Types.Color3;
using Color4 = Daldarix.Common.Base.Types.Color4;
using Format = SharpDX.DXGI.Format;

namespace Daldarix.Common.Graphics.Direct3DWrapper
{
    /// <summary>
    /// Stateless apart from the static sky builder; every generator is static and takes the device
    /// context it creates resources on.
    /// </summary>
    public class ProceduralTextureCreator
    {
        /// <summary>
        /// One builder shared by every sun-sky call and by the pool threads in
        /// GenerateSunSkyEnvironmentNew; it keeps whatever settings the most recent SetSettings
        /// call gave it.
        /// </summary>
        private static SkyBuilder SunSkyBuilder = new SkyBuilder();

        /// <summary>
        /// Entry point that checks the device context and the calling thread, then picks a
        /// generator. The data is cast with "as", so data of the wrong subtype reaches the
        /// generator as null, and the generator then uses its own default size and content. Returns
        /// null for types not listed and for Normalizer and LatLonLookup, whose generators return
        /// null. destinationImage is used only for the sun-sky environment.
        /// </summary>
        public static BaseTexture GenerateProcedural(IDeviceAdapterBaseContext deviceAdapterContext, ProceduralTextureType type, ProceduralTextureData data, IDeviceContext deviceContext, Image destinationImage = null)
        {
            if (deviceContext == null)
            {
                throw new ApplicationException("deviceContext must be set prior to calling GenerateProcedural.");
            }
            // Texture creation below uses deviceContext.Device, so the caller must already be on
            // the device thread.
            deviceContext.AssertIsDeviceThread();
            BaseTexture retVal = null;
            switch (type)
            {
                case ProceduralTextureType.FlatColor:
                    retVal = GenerateFlatColor(data as ProceduralFlatColorData, deviceContext);
                    break;
                case ProceduralTextureType.Checkerboard:
                    retVal = GenerateCheckerboard(data as ProceduralCheckerboardData, deviceContext);
                    break;
                case ProceduralTextureType.Normalizer:
                    retVal = GenerateNormalizer(data, deviceContext);
                    break;
                case ProceduralTextureType.LatLonLookup:
                    retVal = GenerateLatLonLookup(data, deviceContext);
                    break;
                case ProceduralTextureType.WhiteNoise:
                    retVal = GenerateWhiteNoise(data as ProceduralNoiseData, deviceContext);
                    break;
                case ProceduralTextureType.EdgeSmoothing:
                    retVal = GenerateEdgeSmoothing(data, deviceContext);
                    break;
                case ProceduralTextureType.ColorArray1D:
                    retVal = GenerateColorArray(data as ProceduralColorArrayData, deviceContext);
                    break;
                case ProceduralTextureType.SunSkyEnvironment:
                    retVal = GenerateSunSkyEnvironment(deviceAdapterContext, data as ProceduralSunSkyEnvironmentTextureData, deviceContext, destinationImage);
                    break;
                case ProceduralTextureType.CubeMapDifferentialSolidAngleLookup:
                    retVal = GenerateCubeMapDifferentialSolidAngleLookup(data, deviceContext);
                    break;
                case ProceduralTextureType.LightPoints:
                    retVal = GenerateLightPoints(data as ProceduralGaussPointTextureData, deviceContext);
                    break;
                default:
                    return null;
            }
            if (retVal == null)
            {
                return null;
            }
            return retVal;
        }

        /// <summary>
        /// Fills every mip level on the CPU, because each texture is Immutable and so needs initial
        /// data for every subresource when it is created. Volumed data gives a 3D texture, Cubed
        /// gives a six-face cube, and all other data gives a plain 2D texture.
        /// </summary>
        private static BaseTexture GenerateFlatColor(ProceduralFlatColorData data, IDeviceContext deviceContext)
        {
            if (data == null)
            {
                // Null data becomes a 16x16 white 2D texture without mips.
                data = new ProceduralFlatColorData(Color4.White, new Int2(16, 16));
            }
            if (data.Volumed)
            {
                Texture3DDescription td = new Texture3DDescription();
                td.BindFlags = BindFlags.ShaderResource;
                td.CpuAccessFlags = 0;
                // Depth takes Res.y as well, so a Res of (8, 4) gives an 8 wide, 4 high, 4 deep
                // volume.
                td.Depth = data.Res.y;
                td.Height = data.Res.y;
                td.Width = data.Res.x;
                td.Format = Format.R8G8B8A8_UNorm;
                // CalcMipLevels gives the full chain for Res when mipmaps are requested; otherwise
                // only the top level is stored.
                td.MipLevels = data.GenerateMipMaps ? BasicMath.CalcMipLevels(data.Res) : 1;
                td.OptionFlags = 0;
                td.Usage = ResourceUsage.Immutable;
                SharpDX.DataBox[] db = new SharpDX.DataBox[td.MipLevels];
                for (int i = 0; i < td.MipLevels; i++)
                {
                    db[i] = ProceduralTextureCreator.FillFlatColor3D(data, i);
                }
                Texture3D tex = new Texture3D(deviceContext.Device, td, db);
                return new Texture3DAdapter() { TextureResource = tex };
            }
            else if (!data.Cubed)
            {
                Texture2DDescription td = new Texture2DDescription();
                td.ArraySize = 1;
                td.BindFlags = BindFlags.ShaderResource;
                td.CpuAccessFlags = 0;
                td.Format = Format.R8G8B8A8_UNorm;
                td.Height = data.Res.y;
                td.Width = data.Res.x;
                td.MipLevels = data.GenerateMipMaps ? BasicMath.CalcMipLevels(data.Res) : 1;
                td.OptionFlags = 0;
                td.Usage = ResourceUsage.Immutable;
                td.SampleDescription = new SampleDescription(1, 0);
                SharpDX.DataRectangle[] dr = new SharpDX.DataRectangle[td.MipLevels];
                for (int i = 0; i < td.MipLevels; i++)
                {
                    dr[i] = FillFlatColor(data, i);
                }
                Texture2D tex = new Texture2D(deviceContext.Device, td, dr);
                return new Texture2DAdapter() { TextureResource = tex };
            }
            else 
            {//cubemap
                Texture2DDescription td = new Texture2DDescription();
                // Faces are square with side Res.x, and Res.y is ignored in this branch.
                td.ArraySize = 6;
                td.BindFlags = BindFlags.ShaderResource;
                td.CpuAccessFlags = 0;
                td.Format = Format.R8G8B8A8_UNorm;
                td.Height = data.Res.x;
                td.Width = data.Res.x;
                td.MipLevels = data.GenerateMipMaps ? BasicMath.CalcMipLevels(data.Res) : 1;
                td.OptionFlags = ResourceOptionFlags.TextureCube;
                td.Usage = ResourceUsage.Immutable;
                td.SampleDescription = new SampleDescription(1, 0);
                // Direct3D orders subresources as mip + face * MipLevels, so with 5 mips the
                // second mip of the third face sits at index 1 + 2 * 5 = 11.
                SharpDX.DataRectangle[] dr = new SharpDX.DataRectangle[td.MipLevels * 6];
                for (int i = 0; i < td.MipLevels; i++)
                {
                    // The face data is rebuilt square from Res.x so its mip sizes match the cube
                    // description. All six faces then point at the same buffer, since every face
                    // has the same color.
                    dr[i] = FillFlatColor(new ProceduralFlatColorData(data.Color, new Int2(data.Res.x, data.Res.x)), i);
                    dr[i + td.MipLevels] = dr[i];
                    dr[i + td.MipLevels * 2] = dr[i];
                    dr[i + td.MipLevels * 3] = dr[i];
                    dr[i + td.MipLevels * 4] = dr[i];
                    dr[i + td.MipLevels * 5] = dr[i];
                }
                Texture2D tex = new Texture2D(deviceContext.Device, td, dr);
                return new TextureCubeAdapter() { TextureResource = tex };
            }
        }

        /// <summary>
        /// Writes one 4-byte texel per pixel of the mip, in R, G, B, A byte order, to match
        /// R8G8B8A8_UNorm. The row pitch is 4 * width. The stream is not disposed here, so its
        /// memory stays valid while the texture is created from the returned pointer.
        /// </summary>
        private static SharpDX.DataRectangle FillFlatColor(ProceduralFlatColorData data, int miplevel)
        {
            Int2 mipRes = BasicMath.CalculateMipResolution(data.Res, miplevel);
            DataStream ds = new DataStream(4 * mipRes.x * mipRes.y, false, true);
            for (int y = 0; y < mipRes.y; y++)
            {
                for (int x = 0; x < mipRes.x; x++)
                {
                    ds.Write<byte>(data.Color.R);
                    ds.Write<byte>(data.Color.G);
                    ds.Write<byte>(data.Color.B);
                    ds.Write<byte>(data.Color.A);
                }
            }
            ds.Seek(0, SeekOrigin.Begin);
            return new SharpDX.DataRectangle(ds.DataPointer, 4 * mipRes.x);
        }

        /// <summary>
        /// Same as FillFlatColor, but for a volume whose depth equals the mip height. For a 8x4 mip
        /// that is 4 slices of 4 rows of 8 texels: 512 bytes, a row pitch of 32 bytes and a slice
        /// pitch of 128 bytes.
        /// </summary>
        private static DataBox FillFlatColor3D(ProceduralFlatColorData data, int miplevel)
        {
            Int2 mipRes = BasicMath.CalculateMipResolution(data.Res, miplevel);
            DataStream ds = new DataStream(4 * mipRes.x * mipRes.y * mipRes.y, false, true);
            for (int z = 0; z < mipRes.y; z++)
            {
                for (int y = 0; y < mipRes.y; y++)
                {
                    for (int x = 0; x < mipRes.x; x++)
                    {
                        ds.Write<byte>(data.Color.R);
                        ds.Write<byte>(data.Color.G);
                        ds.Write<byte>(data.Color.B);
                        ds.Write<byte>(data.Color.A);
                    }
                }
            }
            ds.Seek(0, SeekOrigin.Begin);
            return new DataBox(ds.DataPointer, 4 * mipRes.x, 4 * mipRes.x * mipRes.y);
        }

        /// <summary>
        /// Null data gives a 16x16 board with 4-texel blocks. Mipmaps are always turned off, so
        /// only mip 0 is filled. Default usage and the UnorderedAccess bind flag leave the texture
        /// writable on the GPU, unlike the Immutable textures made elsewhere in this class.
        /// </summary>
        private static BaseTexture GenerateCheckerboard(ProceduralCheckerboardData data, IDeviceContext deviceContext)
        {
            if (data == null)
            {
                data = new ProceduralCheckerboardData(4, new Int2(16, 16));
            }
            data.GenerateMipMaps = false;
            Texture2DDescription td = new Texture2DDescription();
            td.ArraySize = 1;
            td.BindFlags = BindFlags.ShaderResource | BindFlags.UnorderedAccess;
            td.CpuAccessFlags = 0;
            td.Format = Format.R8G8B8A8_UNorm;
            td.Height = data.Res.y;
            td.Width = data.Res.x;
            td.MipLevels = data.GenerateMipMaps ? BasicMath.CalcMipLevels(data.Res) : 1;
            td.OptionFlags = 0;
            td.Usage = ResourceUsage.Default;
            td.SampleDescription = new SampleDescription(1, 0);
            SharpDX.DataRectangle[] dr = new SharpDX.DataRectangle[td.MipLevels];
            for (int i = 0; i < td.MipLevels; i++)
            {
                dr[i] = FillCheckerboard(data, i);
            }
            Texture2D tex = new Texture2D(deviceContext.Device, td, dr);
            return new Texture2DAdapter() { TextureResource = tex };
        }

        private static SharpDX.DataRectangle FillCheckerboard(ProceduralCheckerboardData data, int mip)
        {
            // The block size halves with each mip level (4, 2, 1 for mips 0, 1, 2).
            int blockSize = data.Blocksize / (1 << mip);
            Int2 mipRes = BasicMath.CalculateMipResolution(data.Res, mip);
            DataStream ds = new DataStream(4 * mipRes.x * mipRes.y, false, true);
            for (int y = 0; y < data.Res.y; y++)
            {
                for (int x = 0; x < data.Res.x; x++)
                {
                    // The color comes from the parity of the block column plus the block row: an
                    // even sum picks C1 and an odd sum picks C2. With a block size of 4, x=5 and
                    // y=2 lie in block column 1 and block row 0, so the texel gets C2.
                    bool flip = true;
                    if ((x / blockSize) % 2 == 1)
                    {
                        flip = !flip;
                    }
                    if ((y / blockSize) % 2 == 1)
                    {
                        flip = !flip;
                    }
                    if (flip)
                    {
                        ds.Write<int>(data.C1.ToInt());
                    }
                    else
                    {
                        ds.Write<int>(data.C2.ToInt());
                    }
                }
            }
            ds.Seek(0, SeekOrigin.Begin);
            return new SharpDX.DataRectangle(ds.DataPointer, 4 * data.Res.x);
        }

        /// <summary>
        /// Only substitutes a default size; no texture is built, so the caller always gets null for
        /// this type.
        /// </summary>
        private static BaseTexture GenerateNormalizer(ProceduralTextureData data, IDeviceContext deviceContext)
        {
            if (data == null)
            {
                data = new ProceduralTextureData(new Int2(256, 256), false);
            }
            return null;
        }

        /// <summary>
        /// Same as the normalizer: the default is set up, but the method returns null.
        /// </summary>
        private static BaseTexture GenerateLatLonLookup(ProceduralTextureData data, IDeviceContext deviceContext)
        {
            if (data == null)
            {
                data = new ProceduralTextureData(new Int2(256, 256), false);
            }
            return null;
        }

        /// <summary>
        /// Stores one R32_Float per texel, filled by
        /// BasicMath.CalculateDifferentialSolidAngleOfCubeMapTexel for each texel of a single
        /// Res-sized face. Null data gives an 8x8 table.
        /// </summary>
        private static BaseTexture GenerateCubeMapDifferentialSolidAngleLookup(ProceduralTextureData data, IDeviceContext deviceContext)
        {
            if (data == null)
            {
                data = new ProceduralTextureData(new Int2(8, 8), false);
            }
            Texture2DDescription td = new Texture2DDescription();
            td.ArraySize = 1;
            td.BindFlags = BindFlags.ShaderResource;
            td.CpuAccessFlags = 0;
            td.Format = Format.R32_Float;
            td.Height = data.Res.y;
            td.Width = data.Res.x;
            td.MipLevels = 1;
            td.OptionFlags = 0;
            td.Usage = ResourceUsage.Immutable;
            td.SampleDescription = new SampleDescription(1, 0);
            DataStream ds = new DataStream(4 * data.Res.x * data.Res.y, false, true);
            float sum = 0.0f;
            for (int y = 0; y < data.Res.y; y++)
            {
                for (int x = 0; x < data.Res.x; x++)
                {
                    // Each value depends only on the texel coordinate and the face resolution.
                    float val = BasicMath.CalculateDifferentialSolidAngleOfCubeMapTexel(new Int2(x, y), data.Res);
                    ds.Write<float>(val);
                    sum += val;
                }
            }
            ds.Seek(0, SeekOrigin.Begin);
            SharpDX.DataRectangle dr = new SharpDX.DataRectangle(ds.DataPointer, 4 * data.Res.x);
            Texture2D tex = new Texture2D(deviceContext.Device, td, new SharpDX.DataRectangle[] { dr });
            return new Texture2DAdapter() { TextureResource = tex };
        }

        /// <summary>
        /// Fills one mip with random bytes in all four channels. The Random instance is made
        /// without a fixed seed, so calls do not repeat a pattern on purpose.
        /// </summary>
        private static BaseTexture GenerateWhiteNoise(ProceduralNoiseData data, IDeviceContext deviceContext)
        {
            if (data == null)
            {
                data = new ProceduralNoiseData();
            }
            Random r = new Random();
            if (data.Volumed)
            {
                // The volume is a cube with side Res.x; Res.y does not affect the 3D case.
                int res = data.Res.x;
                Texture3DDescription td = new Texture3DDescription();
                td.BindFlags = BindFlags.ShaderResource;
                td.CpuAccessFlags = 0;
                td.Depth = res;
                td.Height = res;
                td.Width = res;
                td.Format = Format.R8G8B8A8_UNorm;
                td.MipLevels = 1;
                td.OptionFlags = 0;
                td.Usage = ResourceUsage.Immutable;
                DataStream ds = new DataStream(4 * res * res * res, false, true);
                for (int z = 0; z < res; z++)
                {
                    for (int y = 0; y < res; y++)
                    {
                        for (int x = 0; x < res; x++)
                        {
                            // Next(256) returns 0 to 255, so every byte value is possible in each
                            // channel.
                            Color4 c = new Color4((byte)r.Next(256), (byte)r.Next(256), (byte)r.Next(256), (byte)r.Next(256));
                            ds.Write<int>(c.ToInt());
                        }
                    }
                }
                ds.Seek(0, SeekOrigin.Begin);
                DataBox db = new DataBox(ds.DataPointer, 4 * res, 4 * res * res);
                Texture3D tex = new Texture3D(deviceContext.Device, td, new DataBox[] { db });
                return new Texture3DAdapter() { TextureResource = tex };
            }
            else
            {
                Texture2DDescription td = new Texture2DDescription();
                td.ArraySize = 1;
                td.BindFlags = BindFlags.ShaderResource;
                td.CpuAccessFlags = 0;
                td.Format = Format.R8G8B8A8_UNorm;
                td.Height = data.Res.y;
                td.Width = data.Res.x;
                td.MipLevels = 1;
                td.OptionFlags = 0;
                td.SampleDescription = new SampleDescription(1, 0);
                td.Usage = ResourceUsage.Immutable;
                DataStream ds = new DataStream(4 * data.Res.x * data.Res.y, false, true);
                for (int y = 0; y < data.Res.y; y++)
                {
                    for (int x = 0; x < data.Res.x; x++)
                    {
                        Color4 c = new Color4((byte)r.Next(256), (byte)r.Next(256), (byte)r.Next(256), (byte)r.Next(256));
                        ds.Write<int>(c.ToInt());
                    }
                }
                ds.Seek(0, SeekOrigin.Begin);
                SharpDX.DataRectangle dr = new SharpDX.DataRectangle(ds.DataPointer, 4 * data.Res.x);
                Texture2D tex = new Texture2D(deviceContext.Device, td, new SharpDX.DataRectangle[] { dr });
                return new Texture2DAdapter() { TextureResource = tex };
            }
        }

        /// <summary>
        /// Builds a one-byte-per-texel R8_UNorm mask: texels on the outer ring of the image get 0
        /// and interior texels get 255. For a 4x4 mask only the central 2x2 texels are 255. Null
        /// data gives 16x16.
        /// </summary>
        private static BaseTexture GenerateEdgeSmoothing(ProceduralTextureData data, IDeviceContext deviceContext)
        {
            if (data == null)
            {
                data = new ProceduralTextureData(new Int2(16, 16), false);
            }
            Texture2DDescription td = new Texture2DDescription();
            td.ArraySize = 1;
            td.BindFlags = BindFlags.ShaderResource;
            td.CpuAccessFlags = 0;
            td.Format = Format.R8_UNorm;
            td.Height = data.Res.y;
            td.Width = data.Res.x;
            td.MipLevels = 1;
            td.OptionFlags = 0;
            td.Usage = ResourceUsage.Immutable;
            td.SampleDescription = new SampleDescription(1, 0);
            // One byte per texel, so both the buffer size and the row pitch are Res.x-based with
            // no factor of 4.
            DataStream ds = new DataStream(data.Res.x * data.Res.y, false, true);
            for (int y = 0; y < data.Res.y; y++)
            {
                for (int x = 0; x < data.Res.x; x++)
                {
                    bool outside = true;
                    if (x == 0 || x == data.Res.x - 1 || y == 0 || y == data.Res.y - 1)
                    {
                        outside = false;
                    }
                    if (outside)
                    {
                        ds.Write<byte>(255);
                    }
                    else
                    {
                        ds.Write<byte>(0);
                    }
                }
            }
            ds.Seek(0, SeekOrigin.Begin);
            SharpDX.DataRectangle dr = new SharpDX.DataRectangle(ds.DataPointer, data.Res.x);
            Texture2D tex = new Texture2D(deviceContext.Device, td, new SharpDX.DataRectangle[] { dr });
            return new Texture2DAdapter() { TextureResource = tex };
        }

        /// <summary>
        /// Makes a one-row strip, one texel per list entry, with alpha forced to 255 by
        /// ToColor4(255). Null data gives a single white texel.
        /// </summary>
        private static BaseTexture GenerateColorArray(ProceduralColorArrayData data, IDeviceContext deviceContext)
        {
            if (data == null)
            {
                data = new ProceduralColorArrayData(new List<Color3>() { Color3.White });
            }
            Texture2DDescription td = new Texture2DDescription();
            td.ArraySize = 1;
            td.BindFlags = BindFlags.ShaderResource;
            td.CpuAccessFlags = 0;
            td.Format = Format.R8G8B8A8_UNorm;
            td.Height = 1;
            td.Width = data.ColorArray.Count;
            td.MipLevels = 1;
            td.OptionFlags = 0;
            td.Usage = ResourceUsage.Immutable;
            td.SampleDescription = new SampleDescription(1, 0);
            DataStream ds = new DataStream(4 * data.ColorArray.Count, false, true);
            // Reads entries 0 to Res.x - 1, while the texture width and buffer size come from
            // ColorArray.Count.
            for (int i = 0; i < data.Res.x; i++)
            {
                ds.Write<int>(data.ColorArray[i].ToColor4(255).ToInt());
            }
            ds.Seek(0, SeekOrigin.Begin);
            SharpDX.DataRectangle dr = new SharpDX.DataRectangle(ds.DataPointer, 4 * data.ColorArray.Count);
            Texture2D tex = new Texture2D(deviceContext.Device, td, new SharpDX.DataRectangle[] { dr });
            return new Texture2DAdapter() { TextureResource = tex };
        }

        /// <summary>
        /// Bakes an equirectangular float map: each texel holds a grey floor of 0.2 plus a Gaussian
        /// lobe for each point, peaking where the texel direction matches the point's direction.
        /// Null data gives a 256x128 map with one white point at direction (1, 2, 3) normalized and
        /// a Rho of 0.1.
        /// </summary>
        private static BaseTexture GenerateLightPoints(ProceduralGaussPointTextureData data, IDeviceContext deviceContext)
        {
            if (data == null)
            {
                data = new ProceduralGaussPointTextureData(new Int2(256, 128));
                data.Points.Add(new ProceduralGaussPointTextureData.PointData() { Color = Color3F.White, Dir = new Float3(1, 2, 3).Normalize(), Rho = 0.1f });
            }
            Texture2DDescription td = new Texture2DDescription();
            td.ArraySize = 1;
            td.BindFlags = BindFlags.ShaderResource;
            td.CpuAccessFlags = 0;
            td.Format = Format.R32G32B32A32_Float;
            td.Height = data.Res.y;
            td.Width = data.Res.x;
            td.MipLevels = 1;
            td.OptionFlags = 0;
            td.Usage = ResourceUsage.Immutable;
            td.SampleDescription = new SampleDescription(1, 0);
            // 4 floats of 4 bytes each make 16 bytes per texel, matching R32G32B32A32_Float.
            DataStream ds = new DataStream(4 * sizeof(float) * data.Res.x * data.Res.y, false, true);
            for (int y = 0; y < data.Res.y; y++)
            {
                for (int x = 0; x < data.Res.x; x++)
                {
                    // The first angle grows from near 0 to near 2π across the columns (at a width
                    // of 256, column 0 gives 0.5/256 * 2π ≈ 0.0123). The second runs from just
                    // below π/2 on the top row to just above -π/2 on the bottom row. The
                    // half-texel offsets sample texel centers.
                    Float3 dir = Float3.FromPolar((x + 0.5f) / data.Res.x * 2 * MathHelpers.PI,
                        (MathHelpers.PI / 2) - MathHelpers.PI * ((y + 0.5f) / data.Res.y), 1);
                    Color3F add = new Color3F(0.2f, 0.2f, 0.2f);
                    foreach (ProceduralGaussPointTextureData.PointData point in data.Points)
                    {
                        float dotp = Float3.Dot(point.Dir, dir);
                        // A dot product of 1 (same direction) gives an argument of 0 at the lobe's
                        // center; moving away lowers it toward -2 for the opposite direction, and
                        // Rho controls how fast the weight falls.
                        float gaussVal = MathHelpers.GaussianDistribution(-1 + dotp, 0, point.Rho);
                        add += point.Color * gaussVal;
                    }
                    ds.Write<float>(add.R);
                    ds.Write<float>(add.G);
                    ds.Write<float>(add.B);
                    // Alpha is always 1.
                    ds.Write<float>(1);
                }
            }
            ds.Seek(0, SeekOrigin.Begin);
            SharpDX.DataRectangle dr = new SharpDX.DataRectangle(ds.DataPointer, 4 * sizeof(float) * data.Res.x);
            Texture2D tex = new Texture2D(deviceContext.Device, td, new SharpDX.DataRectangle[] { dr });
            return new Texture2DAdapter() { TextureResource = tex };
        }

        /// <summary>
        /// Null data gives a 1024x512 map. Compute shaders are used only when both the global
        /// drawing settings and the user settings allow them. In that case the result comes from
        /// the image-to-texture translator; otherwise it comes from the CPU generator and the
        /// description td.
        /// </summary>
        private static BaseTexture GenerateSunSkyEnvironment(IDeviceAdapterBaseContext deviceAdapterContext, ProceduralSunSkyEnvironmentTextureData data, IDeviceContext deviceContext, Image destinationImage)
        {
            if (data == null)
            {
                data = new ProceduralSunSkyEnvironmentTextureData(new Int2(1024, 512));
            }
            int imageWidth = data.Res.x;
            int imageHeight = data.Res.y;
            var userSettings = deviceAdapterContext.Get<IUserSettings>();
            Texture2D tex = null;
            Texture2DDescription td = new Texture2DDescription();
            td.ArraySize = 1;
            td.BindFlags = BindFlags.ShaderResource;
            td.CpuAccessFlags = 0;
            // The shared-exponent format packs three 9-bit mantissas and one 5-bit exponent into
            // 32 bits; this description is used only on the CPU branch.
            td.Format = Format.R9G9B9E5_Sharedexp;
            td.Height = imageHeight;
            td.Width = imageWidth;
            td.MipLevels = 1;
            td.OptionFlags = 0;
            td.Usage = ResourceUsage.Immutable;
            td.SampleDescription = new SampleDescription(1, 0);

            if (deviceContext.GlobalDrawingSettings.EnableComputeShaders && userSettings.UseComputeShadersForImageConversion)
            {
                // Chooses between the two compute pipelines below; with 1 the sky is drawn in one
                // pass straight into imageH.
                int path = 1;
                // SetSettings must come first so the property values copied next match
                // data.Settings.
                SunSkyBuilder.SetSettings(data.Settings);
                Dictionary<String, object> dict = new Dictionary<String, object>();
                // Copies every public property of the builder that has a public getter into a
                // name-to-value dictionary, which the compute executor receives as its parameters.
                foreach (var prop in SunSkyBuilder.GetType().GetProperties())
                {
                    if (prop.GetGetMethod() != null)
                    {
                        dict.Add(prop.Name, prop.GetGetMethod().Invoke(SunSkyBuilder, null));
                    }
                }

                if (path == 1)
                {
                    Image imageH = new Image();
                    imageH.PrimaryImageBuffer = new ImageBuffer();
                    imageH.PrimaryImageBuffer.Width = imageWidth;
                    imageH.PrimaryImageBuffer.Height = imageHeight;
                    imageH.PrimaryImageBuffer.Format = Exchange.Imaging.Types.ImageBufferFormat.ARGB32F;
                    // A caller-supplied image replaces the new one, and its own buffer then sets
                    // the output size and receives the result.
                    if (destinationImage != null)
                    {
                        imageH = destinationImage;
                    }

                    var proceduralSkyComputeEXEC = deviceAdapterContext.Get<IImageConversionComputeExecutor>();
                    proceduralSkyComputeEXEC.Setup((TextureMappingImageConversion.DrawProceduralTexture | TextureMappingImageConversion.AAOutput));
                    proceduralSkyComputeEXEC.Execute(imageH, dict);

                    // The buffer is relabeled ARGB16F before translation, so the translator reads
                    // it in that format.
                    imageH.PrimaryImageBuffer.Format = ImageBufferFormat.ARGB16F;
                    var tmb = deviceAdapterContext.Get<ITranslator<Image, BaseTexture>>();
                    BaseTexture tex2 = tmb.Translate(imageH, null, 96);

                    // This directional pass runs in place on imageH after tex2 has been made, with
                    // the format set back to ARGB32F for the pass and to ARGB16F afterwards.
                    proceduralSkyComputeEXEC.Setup((TextureMappingImageConversion.DirectionalAARGB));
                    imageH.PrimaryImageBuffer.Format = ImageBufferFormat.ARGB32F;
                    proceduralSkyComputeEXEC.Execute(imageH, imageH, true);
                    imageH.PrimaryImageBuffer.Format = ImageBufferFormat.ARGB16F;

                    // The executor is disposed after both passes, so a new one is fetched from the
                    // context on every call.
                    proceduralSkyComputeEXEC.Dispose();
                    return tex2;
                }
                else
                {
                    // Two-stage variant: GenerateSunSky writes into imageL, then a GPU1 pass with
                    // anti-aliased output copies it into imageH. Translation and the directional
                    // pass follow as in the branch above.
                    Image imageL = new Image();
                    imageL.PrimaryImageBuffer = new ImageBuffer();
                    imageL.PrimaryImageBuffer.Width = imageWidth;
                    imageL.PrimaryImageBuffer.Height = imageHeight;
                    imageL.PrimaryImageBuffer.Format = Exchange.Imaging.Types.ImageBufferFormat.ARGB32F;

                    Image imageH = new Image();
                    imageH.PrimaryImageBuffer = new ImageBuffer();
                    imageH.PrimaryImageBuffer.Width = imageWidth;
                    imageH.PrimaryImageBuffer.Height = imageHeight;
                    imageH.PrimaryImageBuffer.Format = Exchange.Imaging.Types.ImageBufferFormat.ARGB32F;
                    if (destinationImage != null)
                    {
                        imageH = destinationImage;
                    }

                    var proceduralSkyComputeEXEC = deviceAdapterContext.Get<IImageConversionComputeExecutor>();
                    proceduralSkyComputeEXEC.Setup((TextureMappingImageConversion.GenerateSunSky));
                    proceduralSkyComputeEXEC.Execute(imageL, dict);

                    proceduralSkyComputeEXEC.Setup((TextureMappingImageConversion.GPU1 | TextureMappingImageConversion.AAOutput));
                    proceduralSkyComputeEXEC.Execute(imageL, imageH, false, dict);

                    imageH.PrimaryImageBuffer.Format = ImageBufferFormat.ARGB16F;
                    var tmb = deviceAdapterContext.Get<ITranslator<Image, BaseTexture>>();
                    BaseTexture tex2 = tmb.Translate(imageH, null, 96);

                    proceduralSkyComputeEXEC.Setup((TextureMappingImageConversion.DirectionalAARGB));
                    imageH.PrimaryImageBuffer.Format = ImageBufferFormat.ARGB32F;
                    proceduralSkyComputeEXEC.Execute(imageH, imageH, true);
                    imageH.PrimaryImageBuffer.Format = ImageBufferFormat.ARGB16F;

                    proceduralSkyComputeEXEC.Dispose();
                    return tex2;
                }
            }
            else
            {
                // CPU fallback: the packed rows become the initial data of the Immutable R9G9B9E5
                // texture described above.
                SharpDX.DataRectangle dr = GenerateSunSkyEnvironmentNew(data, destinationImage);
                tex = new Texture2D(deviceContext.Device, td, new SharpDX.DataRectangle[] { dr });
                return new Texture2DAdapter() { TextureResource = tex };
            }
        }

		/// <summary>
		/// Work item for one pool thread: a band of rows to generate into the shared HDR buffer,
		/// plus a callback that reports completion.
		/// </summary>
		private class SkyThreadTask
		{
			public int imageWidth { get; set; }
			public int imageHeight { get; set; }
			public int startY { get; set; }
			public int endY { get; set; }
			/// <summary>
			/// Shared by every task and the calling thread; each writes only the rows of its own
			/// band.
			/// </summary>
			public float[] imageDataHDR;
			public Action finishFunc;

			/// <summary>
			/// Matches the WaitCallback signature that ThreadPool.QueueUserWorkItem expects, so the
			/// task arrives as an object and is cast back. The cancel delegate always answers
			/// false, so a band always runs to its end. finishFunc runs only after GenerateDataHDR
			/// returns.
			/// </summary>
			public static void Process(Object obj)
			{
				SkyThreadTask data = obj as SkyThreadTask;
				Func<bool> cancelDelegate = () =>
				{
					return false;
				};
				SunSkyBuilder.GenerateDataHDR(data.startY, data.endY, 2, data.imageWidth, data.imageHeight, data.imageDataHDR, cancelDelegate);

				data.finishFunc();
			}
		}

        /// <summary>
        /// Fills a float RGB buffer using every processor, then packs it into R9G9B9E5 texels, and
        /// into destinationImage when one is given. Rows are split into equal bands: the calling
        /// thread takes the last band plus any remainder. For a height of 512 and 6 processors the
        /// bands are 85 rows, workers take rows 0 to 425 in five bands, and the caller takes 425 to
        /// 512.
        /// </summary>
        private static SharpDX.DataRectangle GenerateSunSkyEnvironmentNew(ProceduralSunSkyEnvironmentTextureData data, Image destinationImage)
        {
            int imageWidth = data.Res.x;
            int imageHeight = data.Res.y;

            SunSkyBuilder.SetSettings(data.Settings);
            // Three floats per pixel, row-major, so pixel (x, y) starts at (y * width + x) * 3.
            float[] imageDataHDR = new float[3 * imageWidth * imageHeight];

			int PROCESS_COUNT = Math.Max(Environment.ProcessorCount, 1);
			int YCUTOFF = imageHeight / PROCESS_COUNT;
			// Counts the workers still running; with a single processor no work item is queued,
			// the count starts at 0 and the caller generates every row itself.
			int SkyProgressCount = PROCESS_COUNT - 1;
			Action finishFunc = () =>
			{
				// Worker threads decrement this captured local at the same time, so the decrement
				// has to be atomic.
				Interlocked.Decrement(ref SkyProgressCount);
			};

			for (int i = 0; i < PROCESS_COUNT - 1; ++i)
			{
				SkyThreadTask task = new SkyThreadTask();
				task.imageWidth = imageWidth;
				task.imageHeight = imageHeight;
				task.imageDataHDR = imageDataHDR;
				task.startY = i * YCUTOFF;
				task.endY = (i + 1) * YCUTOFF;
				task.finishFunc = finishFunc;

				ThreadPool.QueueUserWorkItem(SkyThreadTask.Process, task);
			}

			Func<bool> cancelDelegate = () =>
			{
				return false;
			};
			SunSkyBuilder.GenerateDataHDR((PROCESS_COUNT - 1) * YCUTOFF, imageHeight, 2, imageWidth, imageHeight, imageDataHDR, cancelDelegate);

			// Polls every 25 ms until each queued band has reported back, so the buffer is
			// complete before packing starts.
			while (SkyProgressCount != 0)
			{
				Thread.Sleep(25);
			}

            if (destinationImage != null)
            {
                // The caller's image gets a new ARGB8 buffer of 4 bytes per pixel, which receives
                // the raw RGBE bytes: three mantissas and the exponent byte in the alpha slot.
                destinationImage.PrimaryImageBuffer.PixelData = new byte[4 * imageWidth * imageHeight];
                destinationImage.PrimaryImageBuffer.Format = Exchange.Imaging.Types.ImageBufferFormat.ARGB8;
            }

            DataStream ds = new DataStream(4 * imageWidth * imageHeight, false, true);
            for (int y = 0; y < imageHeight; y++)
            {
                int rowoffset = y * imageWidth * 3;
                for (int x = 0; x < imageWidth; x++)
                {
                    int imageoffset = rowoffset + x * 3;
                    Color4 c = Float3ToRgbe(new Color3F(imageDataHDR[imageoffset], imageDataHDR[imageoffset + 1], imageDataHDR[imageoffset + 2]));
                    if (destinationImage != null)
                    {
                        imageoffset = (y * imageWidth + x) * 4;
                        destinationImage.PrimaryImageBuffer.PixelData[imageoffset] = c.R;
                        destinationImage.PrimaryImageBuffer.PixelData[imageoffset + 1] = c.G;
                        destinationImage.PrimaryImageBuffer.PixelData[imageoffset + 2] = c.B;
                        destinationImage.PrimaryImageBuffer.PixelData[imageoffset + 3] = c.A;
                    }
                    // Subtracts 111 from the RGBE exponent byte and clamps the result to 1..31,
                    // the range of the 5-bit exponent field. For a pixel of (1, 1, 1),
                    // Float3ToRgbe gives mantissas of 255 and an exponent byte of 128, so the
                    // field gets 17.
                    int zz = c.A;
                    zz -= 111;
                    if (zz < 1) { zz = 1; }
                    if (zz > 31) { zz = 31; }
                    // Places R in bits 0-8, G in bits 9-17, B in bits 18-26 and the exponent in
                    // bits 27-31, the R9G9B9E5_Sharedexp layout. The 8-bit RGBE mantissas fill
                    // only the low 8 bits of each 9-bit field.
                    int g = c.B << 18 | c.G << 9 | c.R | ((zz & 0x1f) << 27);
                    ds.Write<int>(g);
                }
            }
            ds.Seek(0, SeekOrigin.Begin);
            return new SharpDX.DataRectangle(ds.DataPointer, 4 * imageWidth);
        }

        /// <summary>
        /// Single-threaded per-pixel form: each texel direction is computed as in
        /// GenerateLightPoints and colored by GenerateSunSkyColor on Direct3DWrapper.SunSkyBuilder,
        /// then packed the same way as in GenerateSunSkyEnvironmentNew. It does not fill a
        /// destination image.
        /// </summary>
        private static SharpDX.DataRectangle GenerateSunSkyEnvironmentOld(ProceduralSunSkyEnvironmentTextureData data)
        {
            int imageWidth = data.Res.x;
            int imageHeight = data.Res.y;

            DataStream ds = new DataStream(4 * imageWidth * imageHeight, false, true);
            for (int y = 0; y < imageHeight; y++)
            {
                for (int x = 0; x < imageWidth; x++)
                {
                    Float3 dir = Float3.FromPolar((x + 0.5f) / data.Res.x * 2 * MathHelpers.PI,
                        (MathHelpers.PI / 2) - MathHelpers.PI * ((y + 0.5f) / data.Res.y), 1);
                    Color4 c = Float3ToRgbe(Direct3DWrapper.SunSkyBuilder.GenerateSunSkyColor(dir, data));
                    int zz = c.A;
                    zz -= 111;
                    if (zz < 1) { zz = 1; }
                    if (zz > 31) { zz = 31; }
                    int g = c.B << 18 | c.G << 9 | c.R | ((zz & 0x1f) << 27);
                    ds.Write<int>(g);
                }
            }
            ds.Seek(0, SeekOrigin.Begin);
            return new SharpDX.DataRectangle(ds.DataPointer, 4 * imageWidth);
        }

        /// <summary>
        /// Convert a color to RGBE format
        /// </summary>
        public static Color4 Float3ToRgbe(Color3F color)
        {
            // Scales all three channels by one factor chosen from the brightest channel, so that
            // channel lands in 128..255 and the shared exponent is stored as exponent + 128. For
            // (3, 1.5, 0) the maximum 3 splits into 0.75 * 2^2, the factor is 0.75 * 256 / 3 = 64,
            // and the result is R=192, G=96, B=0, A=130.
            Color4 retColor = default(Color4);
            float maxVal = Math.Max(color.R, Math.Max(color.G, color.B));
            // Near-black colors give all-zero bytes, which avoids dividing by a tiny maximum.
            if (maxVal < 1e-32)
            {
                retColor.A = retColor.R = retColor.G = retColor.B = 0;
            }
            else
            {
                float mantissa;
                int exponent;
                SplitMantissaAndExponent(maxVal, out mantissa, out exponent);

                float value = mantissa * 256.0f / maxVal;
                // Min caps the value at 255 because a mantissa of exactly 1 would otherwise
                // produce 256.
                retColor.R = (byte)Math.Min(color.R * value, 255);
                retColor.G = (byte)Math.Min(color.G * value, 255);
                retColor.B = (byte)Math.Min(color.B * value, 255);
                retColor.A = (byte)(exponent + 128);
            }
            return retColor;
        }

        /// <summary>
        /// Splits val into a mantissa in [0.5, 1] and a power of two, so that val = mantissa *
        /// 2^exponent. The first estimate comes from the IEEE-754 exponent bits, and the loop then
        /// corrects it by halving or doubling.
        /// </summary>
        private static void SplitMantissaAndExponent(float val, out float mantissa, out int exponent)
        {
            // Reads the float's bytes assuming little-endian order, so b[3] holds the sign bit and
            // the top seven exponent bits, and the top bit of b[2] holds the last exponent bit.
            // Masking with 0x7F drops the sign.
            byte[] b = BitConverter.GetBytes(val);
            exponent = ((b[3] & 0x7F) << 1) + (b[2] >> 7) - 127;
            // For a normal positive value this gives [1, 2): for 3.0 the exponent is 1 and the
            // mantissa 1.5, which the loop halves to 0.75 with exponent 2. A value of exactly 1.0
            // stays at mantissa 1 with exponent 0.
            mantissa = val / (float)Math.Pow(2.0, exponent);
            while (true)
            {
                // An infinite or NaN input leaves a mantissa the loop could never bring into
                // range, so it throws here instead.
                if (float.IsInfinity(mantissa) || float.IsNaN(mantissa))
                {
                    throw new ApplicationException("Infinite mantissa");
                }
                // Denormal inputs start with a tiny mantissa and an exponent of -127, and are
                // doubled until they reach 0.5.
                if (mantissa < 0.5)
                {
                    mantissa *= 2.0f;
                    --exponent;
                }
                else if (mantissa > 1)
                {
                    mantissa *= 0.5f;
                    ++exponent;
                }
                else
                {
                    break;
                }
            }
        }
    }
}
