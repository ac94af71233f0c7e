/*
 * Exposes a native scene that is held by the base class. The two setters pass a float straight to
 * native functions on the pointer viewed as a Scene. The Create methods only build new managed
 * value objects from their arguments and neither read nor change the scene. The native memory
 * lives until the base class Dispose releases it.
 */
using System;
using Stellar;

public class StellarScene : StellarSceneHandleBase
{
    public StellarRenderConfigOptions RenderOptions;

    /// <summary>
    /// Dispose does not clear this pointer, so a pointer taken here must not be used after the
    /// scene is disposed.
    /// </summary>
    public unsafe Scene* GetUnmanaged()
    {
        return (Scene*)_unmanaged;
    }

    public unsafe void SetMaxEdgeLength(float maxEdgeLength)
    {
        Module1.mqv((Scene*)_unmanaged, maxEdgeLength);
        GC.KeepAlive(this);
    }

    public unsafe void SetRayEpsilon(float epsilonVal)
    {
        Module1.mnr((Scene*)_unmanaged, epsilonVal);
        GC.KeepAlive(this);
    }

    public StellarEmission CreateEmission(float lumens, StellarLightUnit unit)
    {
        return new StellarEmission(lumens, unit);
    }

    public StellarSpectrum CreateSpectrum(float r, float g, float b)
    {
        return new StellarSpectrum(r, g, b);
    }

    public StellarSpectrumParam CreateSpectrumParam(StellarSpectrumSampler sampler)
    {
        return new StellarSpectrumParam(sampler);
    }

    public StellarSpectrumParam CreateSpectrumParam(float r, float g, float b)
    {
        return new StellarSpectrumParam(r, g, b);
    }

    public StellarFloatParam CreateFloatParam(StellarFloatSampler sampler)
    {
        return new StellarFloatParam(sampler);
    }

    public StellarFloatParam CreateFloatParam(float v)
    {
        return new StellarFloatParam(v);
    }

    public StellarFloat3 CreateFloat3(float x, float y, float z)
    {
        return new StellarFloat3(x, y, z);
    }

    public StellarNormalSampler CreateNormalSampler()
    {
        return new StellarNormalSampler();
    }
}
