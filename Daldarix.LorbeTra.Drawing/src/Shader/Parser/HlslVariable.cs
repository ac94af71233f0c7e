/*
 * Parsed HLSL variable whose summary adds "[n]" only when ArrayLength is positive, so zero means
 * not an array.
 */
namespace Daldarix.LorbeTra.Drawing.Shader.Parser {
    public class HlslVariable : HlslDeclaration {
        #region Properties

        public int ArrayLength { get; set; }

        #endregion Properties

        public override string ToString() {
            return ArrayLength > 0
                ? "Var: " + Type + " " + Name + "[" + ArrayLength + "]"
                : "Var: " + Type + " " + Name;
        }
    }
}
