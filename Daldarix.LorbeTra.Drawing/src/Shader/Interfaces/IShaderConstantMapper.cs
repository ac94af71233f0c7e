namespace Daldarix.LorbeTra.Drawing.Shader.Interfaces {
    /// <summary>
    /// Map constants or constant patterns to value production delegates that obviate the need
    /// for these constants on other shaders and these delegates can be used to submit the correct
    /// data that goes into the shader at the right time.
    /// </summary>
    /// <remarks>
    /// Each constant can have one producer on the productin end.  Either a value producer or a
    /// deletegate but not both.  A <c>null</c> production delegate will remove that constant's
    /// production ability from the mapper.
    /// When contributing to the shader map for an instance both entries will be contributed where
    /// there is only one value producer or a default production delegate.  The mapping is created,
    /// by a producer listing, which then can produce the constants.
    /// </remarks>
    public interface IShaderConstantMapper {
        /// <summary>
        /// A constant has at most one producer; registering a delegate for it replaces any value
        /// producer it had.
        /// </summary>
        void RegisterConstant(string constant, IValueProducer producer);

        /// <summary>
        /// Passing a null delegate takes away the constant's ability to be produced.
        /// </summary>
        void RegisterConstant(string constant, ProductionDelegate productionDelegate);

        /// <summary>
        /// Returns false when the constant has no producer registered or its producer writes
        /// nothing.
        /// </summary>
        bool ProduceConstant(string constantname, IShaderValueProductionContext shaderValueProductionContext);
    }
}
