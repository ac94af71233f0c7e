/*
 * Represents a parsed HLSL function: its arguments, the index range of its body, and the names of
 * the functions and variables it depends on, with a one-line summary for display.
 */
using System.Collections.Generic;

namespace Daldarix.LorbeTra.Drawing.Shader.Parser {
    public class HlslFunction : HlslDeclaration {
        #region Properties

        public List<HlslArgument> Arguments { get; } = new List<HlslArgument>();

        public int BodyIndexStart { get; set; }

        public int BodyIndexEnd { get; set; }

        public List<string> DependentFunctions { get; } = new List<string>();

        public List<string> DependentVariables { get; } = new List<string>();

        #endregion Properties

        /// <summary>
        /// Arguments are joined by ", " with none after the last, and the summary ends with the
        /// body range written as "{ start-&gt;end }".
        /// </summary>
        public override string ToString() {
            var args = "";
            for (var i = 0; i < Arguments.Count; i++) {
                var arg = Arguments[i];

                args += arg.ToString();
                if (i != Arguments.Count - 1)
                    args += ", ";
            }

            return "Func: " + Type + " " + Name + "(" + args + ") { " + BodyIndexStart + "->" + BodyIndexEnd + " }";
        }
    }
}
