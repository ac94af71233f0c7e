using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;

namespace Daldarix.LorbeTra.Drawing.GeometryExecutors
{
    /// <summary>
    /// Represents a geometry shader stage applied while drawing.
    /// </summary>
    public interface IGeometryExecutor
    {
        /// <summary>
        /// Adds a constant value to the named buffer.
        /// </summary>
        void AddConstant( string bufferName, object val );

        /// <summary>
        /// Prepares the executor using the given shader manager.
        /// </summary>
        void Setup( IShaderManager shaderManager );

        /// <summary>
        /// Applies the executor to the device.
        /// </summary>
        void Apply( IDeviceContext deviceContext );
    }
}
