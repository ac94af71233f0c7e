/*
 * Compiles a pair of vertex and pixel shader texts into two bytecode outputs and reports success
 * as a boolean.
 */
namespace Daldarix.LorbeTra.Drawing.Shader.Interfaces {
    using SharpDX.D3DCompiler;
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IShaderCompiler {
        /// <summary>
        /// C# requires each out parameter to be assigned before return, so both outputs are set
        /// even when this returns false.
        /// </summary>
        bool CompileShaderText(string vertexshadertext,
                               string pixelshadertext,
                               out ShaderBytecode vertexShaderStream,
                               out ShaderBytecode pixelShaderStream);
    }
}
