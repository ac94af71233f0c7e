namespace Daldarix.LorbeTra.Drawing.Shader.Base {
    using System.Reflection;

    /// <summary>
    /// Designates when a particular fragment function designates a certain shader stage.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum FragmentEntryPassType {
        /// <summary>
        /// Fragment entry points are ignored entirely, no body will be generated.
        /// </summary>
        All,

        /// <summary>
        /// Fragment entry point is not to included in any list, no body will be generated.
        /// </summary>
        None,

        /// <summary>
        /// Fragment entry is to be in the primary pixel shader function.
        /// </summary>
        Primary,

        /// <summary>
        /// Fragment entry is to be a completely independent function, body is generated.
        /// </summary>
        NonPrimary,

        /// <summary>
        /// Fragment entry is to be called in sequence with fragment entrypoints that have the same pass name
        /// designated with the Sequential designation, body is generated.
        /// </summary>
        Sequential
    }
}
