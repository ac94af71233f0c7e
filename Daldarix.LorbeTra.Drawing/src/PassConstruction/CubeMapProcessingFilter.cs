/*
 * Names three cube map filter choices; their implicit values run Reflection 0, Diffuse 1, None 2.
 */
namespace Daldarix.LorbeTra.Drawing.PassConstruction {
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public enum CubeMapProcessingFilter {
        Reflection,
        Diffuse,
        None
    }
}
