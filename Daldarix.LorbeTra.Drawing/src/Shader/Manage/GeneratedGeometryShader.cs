/*
 * Wraps a compiled geometry shader with its bytecode and constant map. All three properties stay
 * null until SetupGeometryShader creates the device object and reads the constants from the
 * bytecode.
 */
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using IDeviceContext = Daldarix.Common.Interfaces.Framework.IDeviceContext;

namespace Daldarix.LorbeTra.Drawing.Shader.Manage
{
    public class GeneratedGeometryShader
    {
        private readonly IShaderConstantMapper _shaderConstantMapper;

        public GeometryShader Shader { get; private set; }

        public ShaderBytecode ShaderByteCode { get; private set; }

        public ShaderConstantMap ConstantMap { get; private set; }

        public GeneratedGeometryShader(IShaderConstantMapper shaderConstantMapper)
        {
            _shaderConstantMapper = shaderConstantMapper;
        }

        public void SetupGeometryShader(ShaderBytecode shaderBytecode, IDeviceContext deviceContext)
        {
            // The shader is created on the context's device, and the bytecode is kept beside it
            // because the constant map is built from that same bytecode.
            Shader = new GeometryShader(deviceContext.Device, shaderBytecode);
            ShaderByteCode = shaderBytecode;
            ConstantMap = new ShaderConstantMap();
            ConstantMap.InitializeFrom(shaderBytecode, deviceContext);
        }
    }
}
