/*
 * Choices for blending a decal with the material: none, override or add.
 */
using System.Reflection;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    public enum DecalMaterialBlendType
    {
        NoBlend,
        Override,
        Add
    }
}
