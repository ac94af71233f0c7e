namespace Daldarix.LorbeTra.Drawing.Shader.Interfaces {
    /// <summary>
    /// Produce is called over and over until the constant buffer can take no more, so it has to
    /// advance its write position each time or the loop never ends.
    /// </summary>
    public interface IValueProducer {
        /// <summary>
        /// In so many words, the production method.
        /// </summary>
        /// <param name="context">May produce values from *any* useful value contained in here.</param>
        /// <returns>We will attempt to write until there is an internal buffer overflow.</returns>
        bool Produce(IShaderValueProductionContext context);
    }
}

namespace Daldarix.LorbeTra.Drawing.Shader.Interfaces {
    /// <summary>
    /// Delegate method that produces a constant from a input context information it
    /// can access from that context.
    /// </summary>
    /// <param name="context">The information about this shader value production
    /// iteration is contained in this context.</param>
    /// <returns>Produce constants in the writes set in the constant buffer objects
    /// that are available from the interface context.  This call will be repeated until
    /// there is an internal buffer overflow situation.</returns>
    public delegate bool ProductionDelegate(IShaderValueProductionContext context);
}
