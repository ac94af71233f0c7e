using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Shader.Base
{
    /// <summary>
    /// Provides information and mechanisms for generating shader constants data.
    /// </summary>
    public class ShaderValueProductionContext : IShaderValueProductionContext
    {
        /// <summary>
        /// Both references are captured at construction and cannot be replaced afterwards; only
        /// Writer can be reassigned.
        /// </summary>
        private readonly IDrawable drawable;
        private readonly IDrawingPass drawingPass;

        /// <summary>
        /// Provides methods for binding shader constants data.
        /// </summary>
        public ShaderConstantWriteContext Writer { get; set; }

        /// <summary>
        /// No null checks: null arguments are stored as given and returned by the properties.
        /// </summary>
        public ShaderValueProductionContext(IDrawable drawable, IDrawingPass drawingPass)
        {
            this.drawable = drawable;
            this.drawingPass = drawingPass;
        }

        /// <summary>
        /// The drawable for which the shader constant values are being produced.
        /// </summary>
        public IDrawable Drawable
        {
            get { return drawable; }
        }

        public IDrawingPass DrawingPass
        {
            get { return drawingPass; }
        }
    }
}
