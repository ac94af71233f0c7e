/*
 * Holds a compiled vertex and pixel shader pair, with their bytecode and one constant map per
 * stage, and sends constant values to both stages. SetupVertexShader and SetupPixelShader each
 * build the device shader from bytecode, keep that bytecode and fill the matching map from it, so
 * both should run before any upload. There are three upload paths: values produced through the
 * mapper from a context, the same with dictionary overrides, or dictionary values alone. Each
 * upload handles the vertex map first and then the pixel map. Dispose releases the shaders, the
 * maps and the bytecode.
 */
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;

namespace Daldarix.LorbeTra.Drawing.Shader.Manage
{
    public class GeneratedShader : IGeneratedShader, IDisposable
    {
        private VertexShader vertexShader;
        private PixelShader pixelShader;

        private ShaderBytecode vertexBytecode;
        private ShaderBytecode pixelBytecode;

        /// <summary>
        /// Both maps are created with the object, so they exist before setup and are filled later
        /// by InitializeFrom.
        /// </summary>
        private ShaderConstantMap vertexConstantMap = new ShaderConstantMap();
        private ShaderConstantMap pixelConstantMap = new ShaderConstantMap();

        private ShaderFunctionSequence selfFunctionSequence;

        /// <summary>
        /// The constructor supplies the mapper and both stages share it. Only UploadConstants and
        /// UploadProvidedConstants use it.
        /// </summary>
        private readonly IShaderConstantMapper shaderConstantMapper;

        private bool _disposed;

        public GeneratedShader(IShaderConstantMapper shaderConstantMapper)
        {
            this.shaderConstantMapper = shaderConstantMapper;
        }

        public void SetupVertexShader(
            ShaderBytecode shaderBytecode,
            IDeviceContext deviceContext)
        {
            vertexShader = new VertexShader(deviceContext.Device, shaderBytecode);
            vertexBytecode = shaderBytecode;

            // The map reads the stored bytecode, so its layout matches the bytecode the shader was
            // just built from.
            vertexConstantMap.InitializeFrom(vertexBytecode, deviceContext);
        }

        public void SetupPixelShader(
            ShaderBytecode shaderBytecode,
            IDeviceContext deviceContext)
        {
            pixelShader = new PixelShader(deviceContext.Device, shaderBytecode);
            pixelBytecode = shaderBytecode;

            pixelConstantMap.InitializeFrom(pixelBytecode, deviceContext);
        }

        public void UploadConstants(IShaderValueProductionContext shaderContext)
        {
            // Both maps get the same context. The stage value tells each map which shader stage
            // its constants belong to.
            vertexConstantMap.UploadConstantsForShader(shaderContext, shaderConstantMapper, ShaderConstantMap.ShaderTypeEnum.Vertex);
            pixelConstantMap.UploadConstantsForShader(shaderContext, shaderConstantMapper, ShaderConstantMap.ShaderTypeEnum.Pixel);
        }

        public void UploadProvidedConstants(IShaderValueProductionContext shaderContext, Dictionary<string, object> data)
        {
            // The same dictionary goes to both stages, so one entry can reach both the vertex and
            // pixel maps.
            vertexConstantMap.UploaConstantsForShaderWithOverrides(shaderContext, shaderConstantMapper, data, ShaderConstantMap.ShaderTypeEnum.Vertex);
            pixelConstantMap.UploaConstantsForShaderWithOverrides(shaderContext, shaderConstantMapper, data, ShaderConstantMap.ShaderTypeEnum.Pixel);
        }

        public void UploadOnlyProvidedConstants(Dictionary<string, object> data)
        {
            // No context or mapper is involved here, so only the values in the dictionary are
            // sent.
            vertexConstantMap.UploadProvidedConstantsForShader(data, ShaderConstantMap.ShaderTypeEnum.Vertex);
            pixelConstantMap.UploadProvidedConstantsForShader(data, ShaderConstantMap.ShaderTypeEnum.Pixel);
        }

        public VertexShader VertexShader
        {
            get { return vertexShader; }
            set { vertexShader = value; }
        }

        public PixelShader PixelShader
        {
            get { return pixelShader; }
            set { pixelShader = value; }
        }

        public ShaderBytecode VertexByteCode
        {
            get { return vertexBytecode; }
        }

        public ShaderBytecode PixelByteCode
        {
            get { return pixelBytecode; }
        }

        public ShaderConstantMap VertexConstantMap
        {
            get { return vertexConstantMap; }
        }

        public ShaderConstantMap PixelConstantMap
        {
            get { return pixelConstantMap; }
        }

        public ShaderFunctionSequence SelfFunctionSequence
        {
            get { return selfFunctionSequence; }
            set { selfFunctionSequence = value; }
        }

        /// <summary>
        /// Returns the vertex map when the argument is true and the pixel map otherwise.
        /// </summary>
        public ShaderConstantMap GetMapTemp(bool vertexmap)
        {
            if (vertexmap)
                return vertexConstantMap;
            else
                return pixelConstantMap;
        }

        public override string ToString()
        {
            // For example, a sequence with 3 vertex fragments and 2 pixel fragments gives
            // "Generated Shader (3vf, 2pf)".
            if (selfFunctionSequence != null)
            {
                return "Generated Shader (" +
                    selfFunctionSequence.vsFragments.Count.ToString() + "vf, " +
                    selfFunctionSequence.psFragments.Count.ToString() + "pf)";
            }
            else
            {
                return "Generated Shader";
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // This guard makes a second Dispose call do nothing.
            if (_disposed)
                return;

            // Resources are released only on the explicit Dispose path. With false, only the flag
            // is set.
            if (disposing)
            {
                // Dispose shader objects
                vertexShader?.Dispose();
                pixelShader?.Dispose();

                // Dispose constant maps
                vertexConstantMap?.Dispose();
                pixelConstantMap?.Dispose();

                // Dispose bytecode
                vertexBytecode?.Dispose();
                pixelBytecode?.Dispose();

                // Null references
                vertexShader = null;
                pixelShader = null;
                vertexConstantMap = null;
                pixelConstantMap = null;
                vertexBytecode = null;
                pixelBytecode = null;
            }

            _disposed = true;
        }
    }
}
