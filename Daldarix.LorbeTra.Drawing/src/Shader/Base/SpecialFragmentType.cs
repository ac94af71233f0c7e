namespace Daldarix.LorbeTra.Drawing.Shader.Base {
    using System.Reflection;

    /// <summary>
    /// This designates that a given fragment is a well known fragment the system can assume is
    /// here by convention.
    /// </summary>
    /// <remarks>
    /// For example, a fragment representing a well known system value read like SV_STENCILVALUEIN
    /// is a fragment that is needed within the shader construction process.  This designation helps
    /// the shader construction process at runtime avoid any pattern matching with <c>Regex</c>.
    /// </remarks>
    [Obfuscation(Exclude = true)]
    public enum SpecialFragmentType {
        /// <summary>
        /// Tags a fragment as well known, so shader construction can find it by value instead of
        /// matching its text.
        /// </summary>
        NotSpecial,
        /// <summary>
        /// The digits name the varying slot being read or written, 0 to 2; each Centroid member
        /// reads the same slot with centroid interpolation.
        /// </summary>
        VaryingRead0,
        VaryingRead1,
        VaryingRead2,
        VaryingWrite0,
        VaryingWrite1,
        VaryingWrite2,
        VaryingRead0Centroid,
        VaryingRead1Centroid,
        VaryingRead2Centroid
    }
}
