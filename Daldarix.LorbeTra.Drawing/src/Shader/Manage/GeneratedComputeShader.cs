/*
 * Holds a compiled compute shader together with its bytecode and constant map. All three stay null
 * until SetupComputeShader runs, which creates the device shader and fills the other two
 * properties from the same bytecode.
 */
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;

namespace Daldarix.LorbeTra.Drawing.Shader.Manage
{
    public class GeneratedComputeShader
    {
        public SharpDX.Direct3D11.ComputeShader Shader { get; private set; }
        
        public ShaderBytecode ShaderByteCode { get; private set; }

        public ShaderConstantMap ConstantMap { get; private set; }

        private IShaderConstantMapper shaderConstantMapper;

        public GeneratedComputeShader(IShaderConstantMapper shaderConstantMapper)
        {
            this.shaderConstantMapper = shaderConstantMapper;
        }

        public void SetupComputeShader(ShaderBytecode shaderBytecode, IDeviceContext deviceContext)
        {
            Shader = new ComputeShader(deviceContext.Device, shaderBytecode);
            ShaderByteCode = shaderBytecode;
            // A fresh map is built on each setup, so a second call replaces the shader, the
            // bytecode and the map together.
            ConstantMap = new ShaderConstantMap();
            ConstantMap.InitializeFrom(shaderBytecode, deviceContext);
        }
    }
}
