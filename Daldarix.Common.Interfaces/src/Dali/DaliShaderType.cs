/*
 * Enumerates the shader kinds that IDaliScene.MaterialSetShader takes; each member has an explicit
 * value from 0 to 12, so the numbering does not depend on member order.
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces.Dali
{
    [Obfuscation(Exclude = true)]
    public enum DaliShaderType
    {
        Surface = 0,
        Shadow = 1,
        Volume = 2,
        Reflection_map = 3,
        Lens = 4,
        Photon = 5,
        PhotonVolume = 6,
        Illuminate = 7,
        Init = 8,
        PhotonInit = 9,
        RenderInit = 10,
        Bump = 11,
        Displace = 12,
    }
}
