namespace Daldarix.LorbeTra.Drawing.Shader.Interfaces {
    using Daldarix.LorbeTra.Drawing.Interfaces;
    using Daldarix.LorbeTra.Drawing.Shader.Base;

    /// <summary>
    /// The production context object for value production provides all the known and accessible
    /// data regards the state of the material and drawme information to the user who produces
    /// a constant based on that context.
    /// </summary>
    public interface IShaderValueProductionContext {
        /// <summary>
        /// The current drawable the constant producer may source it's constant from.
        /// </summary>
        IDrawable Drawable { get; }

        /// <summary>
        /// The current drawing pass at the time the shader and material are drawn.
        /// </summary>
        IDrawingPass DrawingPass { get; }

        /// <summary>
        /// The internal interface representing the allocated constant buffer representing these
        /// specific constants for the current shader.
        /// </summary>
        ShaderConstantWriteContext Writer { get; set; }
    }
}
