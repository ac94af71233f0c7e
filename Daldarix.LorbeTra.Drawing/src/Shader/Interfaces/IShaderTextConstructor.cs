/*
 * Turns a shader function sequence and a device context into shader source text, giving either a
 * vertex and pixel pair or a single compute text.
 */
namespace Daldarix.LorbeTra.Drawing.Shader.Interfaces {
    using Daldarix.Common.Interfaces.Framework;
    using Daldarix.LorbeTra.Drawing.Shader.Base;
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IShaderTextConstructor {
        bool GenerateShader(ShaderFunctionSequence shaderFunctionSequence,
                            IDeviceContext deviceContext,
                            out string vertexShaderText,
                            out string pixelShaderText);

        /// <summary>
        /// This is kept apart from GenerateShader because a compute shader yields one text instead
        /// of two; both methods report success as a boolean.
        /// </summary>
        bool GenerateComputeShader(ShaderFunctionSequence shaderFunctionSequence,
                                   IDeviceContext deviceContext,
                                   out string computeShaderText);
    }
}
