/*
 * Holds one parsed shader function argument and turns it back into a readable declaration string,
 * using HlslCompleteType for the type text and HlslSemantic for the text after the colon.
 */
namespace Daldarix.LorbeTra.Drawing.Shader.Parser {
    public class HlslArgument {
        #region Properties

        public HlslCompleteType Type { get; set; }

        public string Name { get; set; } = "";

        public HlslSemantic Semantic { get; set; } = new HlslSemantic();

        public HlslPassType PassType { get; set; }

        /// <summary>
        /// Uniform specifies whether this is a connected resource or in/out vars
        /// </summary>
        public bool Uniform { get; set; }

        #endregion Properties

        /// <summary>
        /// The pass type is printed by its enum name, such as "Out", and not through
        /// PassTypeToHlslString; when Uniform is false the result starts with a space. For example,
        /// Uniform true, PassType Out, a float3 type and Name n with no semantic give "uniform Out
        /// float3 n".
        /// </summary>
        public override string ToString() {
            var ret = "";

            if (Uniform)
                ret += "uniform";

            ret += " " + PassType + " " + Type + " " + Name;

            if (Semantic.SemanticType != HlslSemantics.None)
                ret += " : " + Semantic;

            return ret;
        }


        /// <summary>
        /// In maps to an empty string because HLSL treats parameters as input by default, and any
        /// value not listed also falls through to an empty string.
        /// </summary>
        public static string PassTypeToHlslString(HlslPassType pt) {
            switch (pt) {
                case HlslPassType.In:
                    return "";
                case HlslPassType.InOut:
                    return "inout";
                case HlslPassType.Out:
                    return "out";
            }

            return "";
        }
    }
}
