/*
 * Keeps the textures used for image-based lighting: a fixed slot for each EnvironmentMapTypes
 * value, plus a growing list of gloss maps keyed by roughness. Each slot or gloss entry is backed
 * either by a render target or by a texture loaded from embedded resources. Callers create targets
 * with CreateRenderTarget and CreateGlossRenderTarget, then fetch them through the indexer or
 * GetGlossMap. Gloss lookups first pass the roughness through GlossMapBins.FindGlossBin, so the
 * useBinnedGlossMaps flag decides which key is searched for. Version and last-used frame numbers
 * on each entry let callers track stale maps, and FlushAgedGlossMaps frees gloss textures that
 * have not been used recently.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LocalizationResources;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Manage;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Format = SharpDX.DXGI.Format;
using Device = SharpDX.Direct3D11.Device;
using Resource = SharpDX.Direct3D11.Resource;

namespace Daldarix.LorbeTra.Drawing.Pass;

public class EnvironmentMapSet : IEnvironmentMapSet
{
    /// <summary>
    /// Indexed by casting EnvironmentMapTypes to int. The constructor fills all seven slots, so
    /// entries are never null here, and an enum value outside 0 to 6 throws
    /// IndexOutOfRangeException.
    /// </summary>
    private readonly EnvironmentMapEntry[] cubeMaps = new EnvironmentMapEntry[7];

    /// <summary>
    /// Kept in insertion order and searched linearly. Entries are never removed, only emptied by
    /// DisposeAll or FlushAgedGlossMaps, and GetGlossMapByIndex and DumpToDDS walk this order.
    /// </summary>
    private readonly List<IBLSpecularMapEntry> glossMaps = new List<IBLSpecularMapEntry>();

    /// <summary>
    /// Decides, in every gloss lookup, between the fixed GlossMapBins table and a bin built for the
    /// exact roughness. CreateFromResources forces it on because the files it loads exist only for
    /// the fixed bins.
    /// </summary>
    private bool useBinnedGlossMaps;

    /// <summary>
    /// Read by GetProjectedLightingInDirection, which returns white while this is null.
    /// </summary>
    private PRTData prtData;

    private readonly IDeviceAdapterContext deviceAdapterContext;

    private readonly IDeviceManager deviceManager;

    private readonly IDrawHelpers drawHelpers;

    public bool UseBinnedGlossMaps
    {
        get
        {
            return useBinnedGlossMaps;
        }
        set
        {
            useBinnedGlossMaps = value;
        }
    }

    public IList<IBLSpecularMapEntry> GlossMaps => glossMaps;

    public PRTData PRTData
    {
        get
        {
            return prtData;
        }
        set
        {
            prtData = value;
        }
    }

    /// <summary>
    /// A render target takes priority over an asset texture. An asset texture is wrapped in a new
    /// AssetTextureWrapperUsage on every call, using the slot's operations and settings. Returns
    /// null when the slot has neither, as before CreateRenderTarget or after DisposeAll.
    /// </summary>
    public ITextureUsage this[EnvironmentMapTypes whichmap]
    {
        get
        {
            if (cubeMaps[(int)whichmap].RenderTarget != null)
            {
                return cubeMaps[(int)whichmap].RenderTarget;
            }

            if (cubeMaps[(int)whichmap].AssetTextureWrapper != null)
            {
                AssetTextureWrapperUsage assetTextureWrapperUsage = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
                assetTextureWrapperUsage.Initialize(cubeMaps[(int)whichmap].AssetTextureWrapper, cubeMaps[(int)whichmap].AssetTextureOperations, cubeMaps[(int)whichmap].AssetTextureSettings);
                return assetTextureWrapperUsage;
            }

            return null;
        }
    }

    public EnvironmentMapSet(IDeviceAdapterContext deviceAdapterContext, IDeviceManager deviceManager, IDrawHelpers drawHelpers)
    {
        this.deviceAdapterContext = deviceAdapterContext;
        this.deviceManager = deviceManager;
        this.drawHelpers = drawHelpers;
        for (int i = 0; i < cubeMaps.Length; i++)
        {
            cubeMaps[i] = new EnvironmentMapEntry();
        }
    }

    /// <summary>
    /// Versions are stored but not interpreted here; DisposeAll resets them to -1.
    /// </summary>
    public int GetMapVersion(EnvironmentMapTypes whichmap)
    {
        return cubeMaps[(int)whichmap].VersionNumber;
    }

    public void SetMapVersion(EnvironmentMapTypes whichmap, int version)
    {
        cubeMaps[(int)whichmap].VersionNumber = version;
    }

    public void IncrementMapVersion(EnvironmentMapTypes environmentMapType)
    {
        cubeMaps[(int)environmentMapType].VersionNumber++;
    }

    /// <summary>
    /// If the bin has zero sampling stages, the unfiltered Reflection map is returned. For example,
    /// roughness 0.003 with binning on falls in the 0 to 0.005 bin. Otherwise the entry is looked
    /// up by the bin's key, so 0.15 looks for the 0.2 entry. The same render-target-first rule as
    /// the indexer then applies, and the result is null when no entry or texture exists.
    /// </summary>
    public ITextureUsage GetGlossMap(float roughness)
    {
        GlossMapRoughnessBin glossMapRoughnessBin = GlossMapBins.FindGlossBin(roughness, useBinnedGlossMaps);
        if (glossMapRoughnessBin.NoFilteringRequired)
        {
            return this[EnvironmentMapTypes.Reflection];
        }

        IBLSpecularMapEntry iBLSpecularMapEntry = FindGlossMapEntry(glossMapRoughnessBin.BinnedRoughness);
        if (iBLSpecularMapEntry != null)
        {
            if (iBLSpecularMapEntry.RenderTarget != null)
            {
                return iBLSpecularMapEntry.RenderTarget;
            }

            if (iBLSpecularMapEntry.AssetTextureWrapper != null)
            {
                AssetTextureWrapperUsage assetTextureWrapperUsage = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
                assetTextureWrapperUsage.Initialize(iBLSpecularMapEntry.AssetTextureWrapper, iBLSpecularMapEntry.AssetTextureOperations, iBLSpecularMapEntry.AssetTextureSettings);
                return assetTextureWrapperUsage;
            }

            return null;
        }

        return null;
    }

    /// <summary>
    /// Returns -1 when no entry matches the binned roughness.
    /// </summary>
    public int GetGlossMapVersion(float roughness)
    {
        GlossMapRoughnessBin glossMapRoughnessBin = GlossMapBins.FindGlossBin(roughness, useBinnedGlossMaps);
        IBLSpecularMapEntry iBLSpecularMapEntry = FindGlossMapEntry(glossMapRoughnessBin.BinnedRoughness);
        if (iBLSpecularMapEntry != null)
        {
            return iBLSpecularMapEntry.VersionNumber;
        }

        return -1;
    }

    /// <summary>
    /// Does nothing when no entry matches, so the entry must already exist.
    /// </summary>
    public void SetGlossMapVersion(float roughness, int version)
    {
        GlossMapRoughnessBin glossMapRoughnessBin = GlossMapBins.FindGlossBin(roughness, useBinnedGlossMaps);
        IBLSpecularMapEntry iBLSpecularMapEntry = FindGlossMapEntry(glossMapRoughnessBin.BinnedRoughness);
        if (iBLSpecularMapEntry != null)
        {
            iBLSpecularMapEntry.VersionNumber = version;
        }
    }

    /// <summary>
    /// These frame numbers drive FlushAgedGlossMaps; -1 means never used or no entry.
    /// </summary>
    public int GetGlossMapLastFrameUsed(float roughness)
    {
        GlossMapRoughnessBin glossMapRoughnessBin = GlossMapBins.FindGlossBin(roughness, useBinnedGlossMaps);
        IBLSpecularMapEntry iBLSpecularMapEntry = FindGlossMapEntry(glossMapRoughnessBin.BinnedRoughness);
        if (iBLSpecularMapEntry != null)
        {
            return iBLSpecularMapEntry.LastUsedFrameNumber;
        }

        return -1;
    }

    public void SetGlossMapLastFrameUsed(float roughness, int frame)
    {
        GlossMapRoughnessBin glossMapRoughnessBin = GlossMapBins.FindGlossBin(roughness, useBinnedGlossMaps);
        IBLSpecularMapEntry iBLSpecularMapEntry = FindGlossMapEntry(glossMapRoughnessBin.BinnedRoughness);
        if (iBLSpecularMapEntry != null)
        {
            iBLSpecularMapEntry.LastUsedFrameNumber = frame;
        }
    }

    /// <summary>
    /// The fixed bin keys differ by at least 0.011, so under this 0.0001 tolerance each key matches
    /// only itself.
    /// </summary>
    private static bool IsSingleMatch(float a, float b)
    {
        return Math.Abs(a - b) < 0.0001f;
    }

    /// <summary>
    /// Returns the first match, so of two entries within 0.0001 of each other the earlier one hides
    /// the later one.
    /// </summary>
    private IBLSpecularMapEntry FindGlossMapEntry(float roughness)
    {
        foreach (IBLSpecularMapEntry glossMap in glossMaps)
        {
            if (IsSingleMatch(glossMap.Roughness, roughness))
            {
                return glossMap;
            }
        }

        return null;
    }

    /// <summary>
    /// Counts p down through the list and resolves the matching entry through GetGlossMap, so
    /// binning and the no-filtering rule still apply to its roughness. A negative p, or one past
    /// the end, yields null.
    /// </summary>
    public ITextureUsage GetGlossMapByIndex(int p)
    {
        foreach (IBLSpecularMapEntry glossMap in glossMaps)
        {
            if (p == 0)
            {
                return GetGlossMap(glossMap.Roughness);
            }
            p--;
        }

        return null;
    }

    /// <summary>
    /// Repeat calls return early once the target is initialized. Changed resolution settings
    /// therefore take effect only after DisposeAll clears the slot.
    /// </summary>
    public void CreateRenderTarget(EnvironmentMapTypes target, IDeviceContext deviceContext)
    {
        if (cubeMaps[(int)target].RenderTarget == null)
        {
            cubeMaps[(int)target].RenderTarget = new RenderTarget("Environment Map Component: " + target);
        }

        if (cubeMaps[(int)target].RenderTarget.IsInitialized())
        {
            return;
        }

        switch (target)
        {
            case EnvironmentMapTypes.Reflection:
                {
                    // Reflection and PreFiltered follow the environment map resolution setting,
                    // halved when render-target downsampling is enabled.
                    Int2 currentResolution = deviceContext.GlobalDrawingSettings.Resolutions.EnvironmentMapSetting.CurrentResolution;
                    if (deviceContext.IsMemoryControlEnabled(MemoryControlType.DownsampleRenderTargets))
                    {
                        cubeMaps[(int)target].RenderTarget.InitializeCubeRenderTarget(currentResolution / 2, true, GetEnvironmentMapFormat(deviceContext.Device), deviceContext);
                    }
                    else
                    {
                        cubeMaps[(int)target].RenderTarget.InitializeCubeRenderTarget(currentResolution, true, GetEnvironmentMapFormat(deviceContext.Device), deviceContext);
                    }

                    // Border addressing on all three axes returns the border color for coordinates
                    // outside the texture instead of wrapping or clamping.
                    cubeMaps[(int)target].RenderTarget.TextureSettings.AddressU = TextureAddress.Border;
                    cubeMaps[(int)target].RenderTarget.TextureSettings.AddressV = TextureAddress.Border;
                    cubeMaps[(int)target].RenderTarget.TextureSettings.AddressW = TextureAddress.Border;
                    break;
                }
            // Fixed sizes that depend on neither settings nor memory control: 128 without mipmaps,
            // 32 with mipmaps.
            case EnvironmentMapTypes.SourceDownsampled128:
                cubeMaps[(int)target].RenderTarget.InitializeCubeRenderTarget(new Int2(128, 128), usemipmaps: false, GetEnvironmentMapFormat(deviceContext.Device), deviceContext);
                break;
            case EnvironmentMapTypes.SourceDownsampled32:
                cubeMaps[(int)target].RenderTarget.InitializeCubeRenderTarget(new Int2(32, 32), usemipmaps: true, GetEnvironmentMapFormat(deviceContext.Device), deviceContext);
                break;
            case EnvironmentMapTypes.DiffuseBlur:
                {
                    // Uses its own resolution setting and is not halved by memory control.
                    Int2 diffuseResolution = deviceContext.GlobalDrawingSettings.Resolutions.DiffuseMapSetting.CurrentResolution;
                    cubeMaps[(int)target].RenderTarget.InitializeCubeRenderTarget(diffuseResolution, usemipmaps: false, GetDiffuseMapFormat(deviceContext.Device), deviceContext);
                    cubeMaps[(int)target].RenderTarget.TextureSettings.AddressU = TextureAddress.Border;
                    cubeMaps[(int)target].RenderTarget.TextureSettings.AddressV = TextureAddress.Border;
                    cubeMaps[(int)target].RenderTarget.TextureSettings.AddressW = TextureAddress.Border;
                    break;
                }
            case EnvironmentMapTypes.SHData:
                // A 9 by 1 row of four-float texels with unordered access. Point filtering makes
                // each texel read exactly, without blending in its neighbors.
                cubeMaps[(int)target].RenderTarget.InitializeRenderTarget(new Int2(9, 1), useMipmaps: false, Format.R32G32B32A32_Float, 0, allowUnorderedAccess: true, deviceContext);
                cubeMaps[(int)target].RenderTarget.TextureSettings.Filter = TextureFilter.MinMagMipPoint;
                break;
            case EnvironmentMapTypes.BRDF:
                // A 256 by 256 two-channel half-float table with unordered access, filtered
                // linearly within a level and by point between mip levels.
                cubeMaps[(int)target].RenderTarget.InitializeRenderTarget(new Int2(256, 256), useMipmaps: false, Format.R16G16_Float, 0, allowUnorderedAccess: true, deviceContext);
                cubeMaps[(int)target].RenderTarget.TextureSettings.Filter = TextureFilter.MinMagLinearMipPoint;
                break;
            case EnvironmentMapTypes.PreFiltered:
                {
                    Int2 currentResolution = deviceContext.GlobalDrawingSettings.Resolutions.EnvironmentMapSetting.CurrentResolution;
                    if (deviceContext.IsMemoryControlEnabled(MemoryControlType.DownsampleRenderTargets))
                    {
                        // Unlike Reflection, this target always has mipmaps and allows unordered
                        // access.
                        cubeMaps[(int)target].RenderTarget.InitializeCubeRenderTarget(currentResolution / 2, usemipmaps: true, GetEnvironmentMapFormat(deviceContext.Device), allowUnorderedAccess: true, deviceContext);
                    }
                    else
                    {
                        cubeMaps[(int)target].RenderTarget.InitializeCubeRenderTarget(currentResolution, usemipmaps: true, GetEnvironmentMapFormat(deviceContext.Device), allowUnorderedAccess: true, deviceContext);
                    }

                    cubeMaps[(int)target].RenderTarget.TextureSettings.AddressU = TextureAddress.Border;
                    cubeMaps[(int)target].RenderTarget.TextureSettings.AddressV = TextureAddress.Border;
                    cubeMaps[(int)target].RenderTarget.TextureSettings.AddressW = TextureAddress.Border;
                    break;
                }
        }
    }

    /// <summary>
    /// The entry is keyed by the roughness exactly as passed, while the getters search for the
    /// binned value, so they find it only when the two agree. With binning on, roughness 0.1 takes
    /// its 64 resolution from the bin. A bin resolution of 0 or less, as in the 0.005 to 0.02 bin,
    /// falls back to the gloss map setting. Memory control then halves each axis, so 64 becomes 32.
    /// </summary>
    public void CreateGlossRenderTarget(float roughness, IDeviceContext deviceContext)
    {
        GlossMapRoughnessBin glossMapRoughnessBin = GlossMapBins.FindGlossBin(roughness, useBinnedGlossMaps);
        IBLSpecularMapEntry iBLSpecularMapEntry = FindGlossMapEntry(roughness);
        if (iBLSpecularMapEntry == null)
        {
            iBLSpecularMapEntry = new IBLSpecularMapEntry();
            iBLSpecularMapEntry.Roughness = roughness;
            // A value of -1 makes FlushAgedGlossMaps skip the entry until a frame is recorded for
            // it.
            iBLSpecularMapEntry.LastUsedFrameNumber = -1;
            iBLSpecularMapEntry.VersionNumber = -1;
            glossMaps.Add(iBLSpecularMapEntry);
        }

        if (iBLSpecularMapEntry.RenderTarget == null)
        {
            iBLSpecularMapEntry.RenderTarget = new RenderTarget("Environment Map Component: Gloss Map (" + roughness + ")");
        }

        if (iBLSpecularMapEntry.RenderTarget.IsInitialized())
        {
            return;
        }

        Int2 x = new Int2(glossMapRoughnessBin.Resolution, glossMapRoughnessBin.Resolution);
        if (glossMapRoughnessBin.Resolution <= 0)
        {
            x = deviceContext.GlobalDrawingSettings.Resolutions.GlossMapSetting.CurrentResolution;
        }

        if (deviceContext.IsMemoryControlEnabled(MemoryControlType.DownsampleRenderTargets))
        {
            x.x /= 2;
            x.y /= 2;
        }

        iBLSpecularMapEntry.RenderTarget.InitializeCubeRenderTarget(x, usemipmaps: false, GetEnvironmentMapFormat(deviceContext.Device), deviceContext);
    }

    /// <summary>
    /// Adds one entry with version 0 for each bin that needs filtering (five for the current
    /// table), without checking for existing entries. File names truncate BinnedRoughness times
    /// 1000.1, so 0.055 gives _gloss_55. The extra 0.1 stops a float slightly below an exact
    /// thousandth from truncating one lower.
    /// </summary>
    public void CreateFromResources(Assembly assembly, string basename, IDeviceContext deviceContext, IProgressState progressState)
    {
        useBinnedGlossMaps = true;
        cubeMaps[0].AssetTextureWrapper = new TextureWrapper();
        cubeMaps[1].AssetTextureWrapper = new TextureWrapper();
        cubeMaps[2].AssetTextureWrapper = new TextureWrapper();
        cubeMaps[3].AssetTextureWrapper = new TextureWrapper();
        cubeMaps[4].AssetTextureWrapper = new TextureWrapper();
        foreach (GlossMapRoughnessBin bin in GlossMapBins.Bins)
        {
            if (!bin.NoFilteringRequired)
            {
                IBLSpecularMapEntry iBLSpecularMapEntry = new IBLSpecularMapEntry();
                iBLSpecularMapEntry.Roughness = bin.BinnedRoughness;
                iBLSpecularMapEntry.VersionNumber = 0;
                iBLSpecularMapEntry.LastUsedFrameNumber = 0;
                iBLSpecularMapEntry.AssetTextureWrapper = new TextureWrapper();
                iBLSpecularMapEntry.AssetTextureWrapper.InitializeFromResourceHandle(assembly, basename + "_gloss_" + (int)(bin.BinnedRoughness * 1000.1f) + ".dds", deviceContext);
                glossMaps.Add(iBLSpecularMapEntry);
            }
        }

        // These suffixes match the ones DumpToDDS writes, so a dumped set loads back under the
        // same basename.
        cubeMaps[3].AssetTextureWrapper.InitializeFromResourceHandle(assembly, basename + "_diffuse.dds", deviceContext);
        cubeMaps[0].AssetTextureWrapper.InitializeFromResourceHandle(assembly, basename + "_base.dds", deviceContext);
        cubeMaps[1].AssetTextureWrapper.InitializeFromResourceHandle(assembly, basename + "_down128.dds", deviceContext);
        cubeMaps[2].AssetTextureWrapper.InitializeFromResourceHandle(assembly, basename + "_down32.dds", deviceContext);
    }

    /// <summary>
    /// Prefers 16-bit float, then 32-bit float, then 8-bit normalized RGBA, keeping values above 1
    /// whenever a float format can be rendered to.
    /// </summary>
    public Format GetEnvironmentMapFormat(Device device)
    {
        if (drawHelpers.CanRenderTo(Format.R16G16B16A16_Float, true))
        {
            return Format.R16G16B16A16_Float;
        }

        if (drawHelpers.CanRenderTo(Format.R32G32B32A32_Float, true))
        {
            return Format.R32G32B32A32_Float;
        }

        drawHelpers.CanRenderTo(Format.R8G8B8A8_UNorm, true);
        return Format.R8G8B8A8_UNorm;
    }

    public bool CanFilterEnvironmentMapFormatBilinearly(Device device)
    {
        return true;
    }

    public Format GetDiffuseMapFormat(Device device)
    {
        return GetEnvironmentMapFormat(device);
    }

    public void DoSHProjection()
    {
        throw new NotImplementedException("DX11 has no SH projection methods.");
    }

    private void StoreEnvironmentCoeffs(SlimDX.SHVector redCoeffs, SlimDX.SHVector greenCoeffs, SlimDX.SHVector blueCoeffs)
    {
        if (prtData == null)
        {
            prtData = new PRTData();
        }

        for (int i = 0; i < redCoeffs.Coefficients.Length; i++)
        {
            prtData.BaseEnvironmentCoeffs[i].X = redCoeffs[i];
            prtData.BaseEnvironmentCoeffs[i].Y = greenCoeffs[i];
            prtData.BaseEnvironmentCoeffs[i].Z = blueCoeffs[i];
        }
    }

    /// <summary>
    /// Evaluates the nine stored coefficients per channel in the direction of normal, with X and Y
    /// negated and the vector normalized. Each channel forms a symmetric 4 by 4 matrix M, and the
    /// channel's result is v·(M v)/π with v = (direction, 1). For example, if only the first
    /// coefficient is set, to 1, only the bottom-right element c4 is nonzero, so every direction
    /// gives 0.886227/π, about 0.282.
    /// </summary>
    public Color3F GetProjectedLightingInDirection(Float3 normal)
    {
        if (prtData == null)
        {
            return Color3F.White;
        }

        float c1 = 0.429043f;
        float c2 = 0.511664f;
        float c3 = 0.743125f;
        float c4 = 0.886227f;
        float c5 = 0.247708f;
        Float3 l00 = prtData.BaseEnvironmentCoeffs[0];
        Float3 l1m1 = prtData.BaseEnvironmentCoeffs[1];
        Float3 l10 = prtData.BaseEnvironmentCoeffs[2];
        Float3 l11 = prtData.BaseEnvironmentCoeffs[3];
        Float3 l2m2 = prtData.BaseEnvironmentCoeffs[4];
        Float3 l2m1 = prtData.BaseEnvironmentCoeffs[5];
        Float3 l20 = prtData.BaseEnvironmentCoeffs[6];
        Float3 l21 = prtData.BaseEnvironmentCoeffs[7];
        Float3 l22 = prtData.BaseEnvironmentCoeffs[8];
        Float3 direction = new Float3(0f - normal.X, 0f - normal.Y, normal.Z).Normalize();
        Float4 vec = new Float4(direction, 1f);
        Matrix44 redMatrix = new Matrix44(c1 * l22.X, c1 * l2m2.X, c1 * l21.X, c2 * l11.X, c1 * l2m2.X, (0f - c1) * l22.X, c1 * l2m1.X, c2 * l1m1.X, c1 * l21.X, c1 * l2m1.X, c3 * l20.X, c2 * l10.X, c2 * l11.X, c2 * l1m1.X, c2 * l10.X, c4 * l00.X - c5 * l20.X);
        Matrix44 greenMatrix = new Matrix44(c1 * l22.Y, c1 * l2m2.Y, c1 * l21.Y, c2 * l11.Y, c1 * l2m2.Y, (0f - c1) * l22.Y, c1 * l2m1.Y, c2 * l1m1.Y, c1 * l21.Y, c1 * l2m1.Y, c3 * l20.Y, c2 * l10.Y, c2 * l11.Y, c2 * l1m1.Y, c2 * l10.Y, c4 * l00.Y - c5 * l20.Y);
        Matrix44 blueMatrix = new Matrix44(c1 * l22.Z, c1 * l2m2.Z, c1 * l21.Z, c2 * l11.Z, c1 * l2m2.Z, (0f - c1) * l22.Z, c1 * l2m1.Z, c2 * l1m1.Z, c1 * l21.Z, c1 * l2m1.Z, c3 * l20.Z, c2 * l10.Z, c2 * l11.Z, c2 * l1m1.Z, c2 * l10.Z, c4 * l00.Z - c5 * l20.Z);
        Float4 redProduct = redMatrix.Transform(vec);
        Float4 greenProduct = greenMatrix.Transform(vec);
        Float4 blueProduct = blueMatrix.Transform(vec);
        return new Color3F
        {
            R = Float4.Dot(vec, redProduct) / (float)Math.PI,
            G = Float4.Dot(vec, greenProduct) / (float)Math.PI,
            B = Float4.Dot(vec, blueProduct) / (float)Math.PI
        };
    }

    /// <summary>
    /// Gloss entries stay in the list with their roughness, so a later CreateGlossRenderTarget for
    /// the same roughness reuses the entry and builds a new target. A second call finds only nulls.
    /// </summary>
    public void DisposeAll()
    {
        for (int i = 0; i < 7; i++)
        {
            if (cubeMaps[i].AssetTextureWrapper != null)
            {
                cubeMaps[i].AssetTextureWrapper.Dispose();
            }

            if (cubeMaps[i].RenderTarget != null)
            {
                cubeMaps[i].RenderTarget.Dispose();
            }

            cubeMaps[i].VersionNumber = -1;
            cubeMaps[i].AssetTextureWrapper = null;
            cubeMaps[i].RenderTarget = null;
        }

        foreach (IBLSpecularMapEntry glossMap in glossMaps)
        {
            if (glossMap.AssetTextureWrapper != null)
            {
                glossMap.AssetTextureWrapper.Dispose();
            }

            if (glossMap.RenderTarget != null)
            {
                glossMap.RenderTarget.Dispose();
            }

            glossMap.VersionNumber = -1;
            glossMap.AssetTextureWrapper = null;
            glossMap.RenderTarget = null;
            glossMap.LastUsedFrameNumber = -1;
        }
    }

    /// <summary>
    /// Frees the GPU texture but keeps the RenderTarget object, and resets both numbers to -1 so
    /// the entry is not flushed again until it is used. With currentframecount 1000 and
    /// agethreshold 60, a map last used at frame 939 is freed and one used at 940 is kept.
    /// Never-used entries, and entries without a usable render target, are skipped.
    /// </summary>
    public void FlushAgedGlossMaps(int currentframecount, int agethreshold)
    {
        foreach (IBLSpecularMapEntry glossMap in glossMaps)
        {
            if (glossMap.RenderTarget != null && glossMap.RenderTarget.IsUsableTexture() && glossMap.LastUsedFrameNumber > -1 && glossMap.LastUsedFrameNumber < currentframecount - agethreshold)
            {
                glossMap.RenderTarget.DisposeDirectXTexture();
                glossMap.VersionNumber = -1;
                glossMap.LastUsedFrameNumber = -1;
            }
        }
    }

    /// <summary>
    /// Slots whose indexer result is null are skipped. Gloss names use the same times-1000.1
    /// truncation as CreateFromResources, so 0.2 gives _gloss_200.
    /// </summary>
    public void DumpToDDS(string fn)
    {
        // EndsWith is case-sensitive here, so a .DDS ending stays and the suffixes are appended
        // after it.
        if (fn.EndsWith(".dds"))
        {
            fn = fn.Substring(0, fn.Length - 4);
        }

        RenderTarget renderTarget = (RenderTarget)this[EnvironmentMapTypes.Reflection];
        if (renderTarget != null)
        {
            Texture2DUtils.SaveTextureToFile(deviceAdapterContext.DeviceContext.Device, deviceAdapterContext.DeviceContext.ImmediateContext, (Resource)renderTarget.GetUnderlyingResource(), SharpDX.Direct3D9.ImageFileFormat.Dds, fn + "_base.dds");
        }

        renderTarget = (RenderTarget)this[EnvironmentMapTypes.SourceDownsampled128];
        if (renderTarget != null)
        {
            Texture2DUtils.SaveTextureToFile(deviceAdapterContext.DeviceContext.Device, deviceAdapterContext.DeviceContext.ImmediateContext, (Resource)renderTarget.GetUnderlyingResource(), SharpDX.Direct3D9.ImageFileFormat.Dds, fn + "_down128.dds");
        }

        renderTarget = (RenderTarget)this[EnvironmentMapTypes.SourceDownsampled32];
        if (renderTarget != null)
        {
            Texture2DUtils.SaveTextureToFile(deviceAdapterContext.DeviceContext.Device, deviceAdapterContext.DeviceContext.ImmediateContext, (Resource)renderTarget.GetUnderlyingResource(), SharpDX.Direct3D9.ImageFileFormat.Dds, fn + "_down32.dds");
        }

        renderTarget = (RenderTarget)this[EnvironmentMapTypes.DiffuseBlur];
        if (renderTarget != null)
        {
            Texture2DUtils.SaveTextureToFile(deviceAdapterContext.DeviceContext.Device, deviceAdapterContext.DeviceContext.ImmediateContext, (Resource)renderTarget.GetUnderlyingResource(), SharpDX.Direct3D9.ImageFileFormat.Dds, fn + "_diffuse.dds");
        }

        foreach (IBLSpecularMapEntry glossMap in GlossMaps)
        {
            renderTarget = glossMap.RenderTarget;
            // Only targets that have been rendered into and still hold a resource are written.
            if (renderTarget != null && renderTarget.IsWrittenRenderTarget() && renderTarget.GetUnderlyingResource() != null)
            {
                Texture2DUtils.SaveTextureToFile(deviceAdapterContext.DeviceContext.Device, deviceAdapterContext.DeviceContext.ImmediateContext, (Resource)renderTarget.GetUnderlyingResource(), SharpDX.Direct3D9.ImageFileFormat.Dds, fn + "_gloss_" + (int)(glossMap.Roughness * 1000.1f) + ".dds");
            }
        }
    }
}
