using System.Reflection;

namespace Daldarix.LorbeTra.Drawing.Base
{
    /// <summary>
    /// Overlay types represent a rendertarget to be drawn over another rendering
    /// </summary>
    [Obfuscation(Exclude=true)]
    public enum OverlayTypes { ShadowMap, PostProcess, EnvironmentMap, PickTarget, PostProcessLogLuminance, PostProcessIntensity, PlanarReflectionMap, Selection, AccumulationInput, EnvironmentShadowMap, GeometryBake }
}
