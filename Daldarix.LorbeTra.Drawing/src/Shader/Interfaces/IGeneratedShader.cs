namespace Daldarix.LorbeTra.Drawing.Shader.Interfaces {
    using Daldarix.Common.Interfaces.Framework;
    using Daldarix.LorbeTra.Drawing.Shader.Base;
    using SharpDX.Direct3D11;
    using System.Collections.Generic;

    /// <summary>Represents a class containing all the generated shaders and values of constants that are produced by the material.</summary>
    /// <remarks>
    /// Although specifically targeted at Direct3D, this class will store the generated shader, along with available
    /// constant buffers and the byte code.
    ///
    /// Though some properties in this object are <c>ReadOnly</c>, this class is mutable.
    /// </remarks>
    public interface IGeneratedShader : System.IDisposable {

        /// <summary>
        /// The shader objects are set by SetupVertexShader and SetupPixelShader from the byte code,
        /// using the device context passed in.
        /// </summary>
        VertexShader VertexShader { get; set; }

        PixelShader PixelShader { get; set; }

        /// <summary>
        /// Compiled vertex shader byte code for this shader.
        /// </summary>
        SharpDX.D3DCompiler.ShaderBytecode VertexByteCode { get; }

        /// <summary>
        /// Compiled pixel shader byte code for this shader.
        /// </summary>
        SharpDX.D3DCompiler.ShaderBytecode PixelByteCode { get; }

        /// <summary>
        /// Vertex and pixel stages each keep their own constant map, because their constant buffers
        /// are laid out separately.
        /// </summary>
        ShaderConstantMap VertexConstantMap { get; }

        ShaderConstantMap PixelConstantMap { get; }

        /// <summary>
        /// Returns just the self function sequence that was used to generate this structure.
        /// </summary>
        ShaderFunctionSequence SelfFunctionSequence { get; set; }

        void SetupVertexShader(SharpDX.D3DCompiler.ShaderBytecode shaderBytecode, IDeviceContext deviceContext);

        void SetupPixelShader(SharpDX.D3DCompiler.ShaderBytecode shaderBytecode, IDeviceContext deviceContext);

        /// <summary>
        /// Fills every constant in both maps through the production context, so its Writer must
        /// point at this shader's buffers before the call.
        /// </summary>
        void UploadConstants(IShaderValueProductionContext shaderContext);

        /// <summary>
        /// Writes the given name to value pairs along with the constants the context produces.
        /// </summary>
        void UploadProvidedConstants(IShaderValueProductionContext shaderContext,
                                     Dictionary<string, object> data);

        /// <summary>
        /// Writes only the given values and needs no production context.
        /// </summary>
        void UploadOnlyProvidedConstants(Dictionary<string, object> data);

        /// <summary>
        /// Returns the vertex stage map when the argument is true and the pixel stage map when it
        /// is false.
        /// </summary>
        ShaderConstantMap GetMapTemp(bool vertexmap);
    }
}
