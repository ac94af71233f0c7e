/*
 * Groups one resolution setting each for shadow, cube shadow, environment, diffuse and gloss maps,
 * plus maximum texture size.
 */
namespace Daldarix.Common.Interfaces.Framework
{
    public interface IResolutions
    {
        IResolutionSetting ShadowMapSetting { get; }
        IResolutionSetting CubeShadowMapSetting { get; }
        IResolutionSetting EnvironmentMapSetting { get; }
        IResolutionSetting DiffuseMapSetting { get; }
        IResolutionSetting GlossMapSetting { get; }
        IResolutionSetting MaximumTextureSizeSetting { get; }
    }
}
