namespace Daldarix.LorbeTra.Drawing.Shader.Base {
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public enum MultiPassBlendType {
        /// <summary>
        /// Selects how the output of each shader in a multi-pass sequence is blended with what
        /// earlier passes wrote.
        /// </summary>
        Additive,
        Subtractive,
        Multiplicative,
        Alpha,
        None,
        // This is for drawing the ground shadows
        GroundAlphaAccumulated,
        TexturedGroundAlpha
    }
}
