/*
 * Names three parameter directions, In, Out and InOut, with implicit values 0 to 2.
 */
namespace Daldarix.LorbeTra.Drawing.Shader.Parser {
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public enum HlslPassType {
        In,
        Out,
        InOut,
    }
}
