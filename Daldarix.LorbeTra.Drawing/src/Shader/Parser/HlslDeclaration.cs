namespace Daldarix.LorbeTra.Drawing.Shader.Parser {
    /// <summary>
    /// A declaration at the outer level of the shader listing. StartPosition and EndPosition are
    /// the positions of its first and last character in the parsed source, both inclusive.
    /// </summary>
    public abstract class HlslDeclaration {
        #region Properties

        public HlslCompleteType Type { get; set; } = new HlslCompleteType();

        public string Name { get; set; } = "";

        public int StartPosition { get; set; }

        public int EndPosition { get; set; }

        #endregion Properties
    }
}
