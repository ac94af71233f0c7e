/*
 * Lists memory-saving measures as bit flags that can be combined with bitwise OR into a single
 * value.
 */
using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Framework
{
    /// <summary>
    /// Every member but FullData is a distinct single bit, so DownsampleTextureUsage |
    /// ForceNoAntialiasing yields 0x101.
    /// </summary>
    [Flags]
    [Obfuscation(Exclude = true)]
    public enum MemoryControlType
    {
        /// <summary>
        /// Zero means no measure is set; HasFlag(FullData) is true for any value, so test for it
        /// with equality instead.
        /// </summary>
        FullData = 0x00,
        DownsampleTextureUsage = 0x01,
        DownsampleTextureUsageMore = 0x02,
        DownsampleRenderTargets = 0x04,
        ForceDisableShadows = 0x08,
        ForceDisableEnvironments = 0x10,
        ForceDisableReflections = 0x20,
        CompressMeshNormals = 0x40,
        DisallowMeshTextureCoordinatesAndTangents = 0x80,
        ForceNoAntialiasing = 0x100,
        SimplifyMeshes = 0x200,
        SimplifyMeshesMore = 0x400,
        ForceDisableGlossMaps = 0x800,
        DownsampleShadowMaps = 0x1000,
        ReduceVideoMemoryAssetReservationSize = 0x2000,
        ReduceVideoMemoryCubeForEachLight = 0x4000,
        DisableMotionBlur = 0x8000,
        ReduceMotionBlurQuality = 0x10000,
        DisableMotionBlurHighQualityOption = 0x20000,
        DisableDepthOfField = 0x40000,
        DisableDepthOfFieldHighQualityOption = 0x80000,
        DisableWaterHighQuality = 0x100000,
        DisableMSAASixteenSample = 0x200000,
        DisableMSAASix4Sample = 0x400000,
        DisableMSAAFour16Sample = 0x800000,
        DisableSphericalHarmonicBakedLighting = 0x1000000,
        /// <summary>
        /// The top bit used is 0x2000000, well within the enum's default int type.
        /// </summary>
        DisableBakedLightingMaps = 0x2000000
    }
}
