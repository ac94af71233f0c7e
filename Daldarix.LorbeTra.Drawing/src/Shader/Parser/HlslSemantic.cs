/*
 * Holds an HLSL semantic, either one known enum value or a free-form custom name.
 */
using System;

namespace Daldarix.LorbeTra.Drawing.Shader.Parser {
    public class HlslSemantic {
        #region Properties

        public HlslSemantics SemanticType { get; set; } = HlslSemantics.None;

        public string CustomName { get; set; } = "";

        #endregion Properties

        /// <summary>
        /// A string that matches no HlslSemantics member name is kept verbatim in CustomName and
        /// marked Custom.
        /// </summary>
        public void FromString(string s) {
            if (Enum.TryParse(s, out HlslSemantics sem)) {
                SemanticType = sem;
            } else {
                CustomName = s;
                SemanticType = HlslSemantics.Custom;
            }
        }

        /// <summary>
        /// For None this returns CustomName, which stays empty unless it was set earlier.
        /// </summary>
        public override string ToString() {
            if (SemanticType == HlslSemantics.Custom || SemanticType == HlslSemantics.None)
                return CustomName;
            return SemanticType.ToString();
        }
    }
}
