/*
 * Maps a roughness to the settings for its gloss map: one of six fixed bins covering 0 to 1, or a
 * bin built for that exact roughness when binning is off. Each bin gives the key EnvironmentMapSet
 * searches for, the number of sampling stages, and the cube resolution.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Base;

namespace Daldarix.LorbeTra.Drawing.Pass;

public static class GlossMapBins
{
    private static readonly List<GlossMapRoughnessBin> bins = new List<GlossMapRoughnessBin>();

    public static List<GlossMapRoughnessBin> Bins => bins;

    /// <summary>
    /// Bins share their edges and the first match wins, so a value on an edge, such as 0.02,
    /// belongs to the lower bin.
    /// </summary>
    static GlossMapBins()
    {
        bins.Add(new GlossMapRoughnessBin(0f, 0.005f, 0.001f, EnvironmentMapTypes.Reflection, 0, 0));
        bins.Add(new GlossMapRoughnessBin(0.005f, 0.02f, 0.012f, EnvironmentMapTypes.Reflection, 512, 0));
        bins.Add(new GlossMapRoughnessBin(0.02f, 0.07f, 0.055f, EnvironmentMapTypes.Reflection, 96, 128));
        bins.Add(new GlossMapRoughnessBin(0.07f, 0.14f, 0.1f, EnvironmentMapTypes.Reflection, 64, 64));
        bins.Add(new GlossMapRoughnessBin(0.14f, 0.3f, 0.2f, EnvironmentMapTypes.SourceDownsampled128, 64, 64));
        bins.Add(new GlossMapRoughnessBin(0.3f, 1f, 0.4f, EnvironmentMapTypes.SourceDownsampled128, 64, 64));
    }

    /// <summary>
    /// Binned input is clamped, so 1.5 lands in the 0.3 to 1 bin with key 0.4. The fallback is
    /// reached only when every comparison fails, as for NaN. Unbinned input below 0.025 needs no
    /// filtering.
    /// </summary>
    public static GlossMapRoughnessBin FindGlossBin(float roughness, bool binned)
    {
        if (binned)
        {
            roughness = Math.Min(roughness, 1f);
            roughness = Math.Max(roughness, 0f);
            foreach (GlossMapRoughnessBin bin in bins)
            {
                if (roughness >= bin.MinimumRoughness && roughness <= bin.MaximumRoughness)
                {
                    return bin;
                }
            }

            return new GlossMapRoughnessBin(0f, 1f, 0.2f, EnvironmentMapTypes.Reflection, 8, 256);
        }

        if (roughness < 0.025f)
        {
            return new GlossMapRoughnessBin(roughness, roughness, roughness, EnvironmentMapTypes.Reflection, 0, 0);
        }

        // Example: roughness 0.25 gives scaledRoughness 0.25, 64/0.25 gives 256 stages, and the
        // cube size is 128/2 = 64.
        float scaledRoughness = Math.Min(roughness, 0.5f) * 2f;
        scaledRoughness *= scaledRoughness;
        // The stage count is capped at 512. Roughness above 0.5 is clamped, so at least 64 stages
        // result; roughness 1 gives exactly 64.
        int samplingStages = (int)Math.Min(64f / scaledRoughness, 512f);
        int cubeResolution = BasicMath.CalcClosestPowerOfTwoRoundDown(samplingStages - 1) / 2;
        return new GlossMapRoughnessBin(roughness, roughness, roughness, EnvironmentMapTypes.Reflection, samplingStages, cubeResolution);
    }
}

/// <summary>
/// NoFilteringRequired is set once in the constructor, so later changes to RequiredSamplingStages
/// do not update it.
/// </summary>
public struct GlossMapRoughnessBin
{
    public float BinnedRoughness;

    public EnvironmentMapTypes SourceFilterMap;

    public int RequiredSamplingStages;

    public bool NoFilteringRequired;

    public float MinimumRoughness;

    public float MaximumRoughness;

    public int Resolution;

    public GlossMapRoughnessBin(float min, float max, float roughness, EnvironmentMapTypes sourcemap, int requiredsamplestages, int cubeResolution)
    {
        MinimumRoughness = min;
        MaximumRoughness = max;
        BinnedRoughness = roughness;
        SourceFilterMap = sourcemap;
        RequiredSamplingStages = requiredsamplestages;
        NoFilteringRequired = RequiredSamplingStages == 0;
        Resolution = cubeResolution;
    }
}
