/*
 * Compiles HLSL text into geometry shaders against the gs_5_0 profile. The text comes from a
 * string or from an embedded resource, is compiled, and is wrapped in a GeneratedGeometryShader
 * built on the shared device context. Compiler warnings are logged, and a failed compile is logged
 * and returned as null rather than thrown.
 */
using System.Text;
using System.IO;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using SharpDX;
using SharpDX.D3DCompiler;

namespace Daldarix.LorbeTra.Drawing.Shader.Manage
{
    public class GeometryShaderCompiler
    {
        readonly IGlobalDrawingSettings _globalDrawingSettings;
        private readonly IShaderConstantMapper _shaderConstantMapper;
        private readonly IDeviceContext _deviceContext;

        public GeometryShaderCompiler(
            IGlobalDrawingSettings globalDrawingSettings,
            IDeviceContext deviceContext,
            IShaderConstantMapper shaderConstantMapper
            )
        {
            _globalDrawingSettings = globalDrawingSettings;
            _shaderConstantMapper = shaderConstantMapper;
            _deviceContext = deviceContext;
        }

        public GeneratedGeometryShader LoadComputeShaderFromLocalResource(string shadername)
        {
            // Resources are looked up under the GeometryFX prefix of the executing assembly, so a
            // name such as Outline resolves to that prefix followed by Outline.hlsl.
            return LoadComputeShaderFromResource(
                Assembly.GetExecutingAssembly(),
                "Daldarix.LorbeTra.Drawing.Shader.GeometryFX." + shadername + ".hlsl");
        }

        public GeneratedGeometryShader CompileShaderText(string computeShaderText)
        {
            // Text passed in directly must use GeometryShaderMain as its entry point, while
            // resource text is compiled from main instead.
            return FromText(computeShaderText, "GeometryShaderMain");
        }

        public GeneratedGeometryShader LoadComputeShaderFromResource(Assembly assembly, string resourcename)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourcename))
            {
                var raw = StreamOperations.StreamToByteArray(stream);
                // Under ASCII decoding, bytes above 127 become question marks.
                var shaderText = Encoding.ASCII.GetString(raw);
                return FromText(shaderText, "main");
            }
        }

        GeneratedGeometryShader FromText(string shaderText, string entryPoint)
        {
            try
            {
                CompilationResult compilationResult;
                compilationResult = ShaderBytecode.Compile(shaderText, entryPoint, "gs_5_0");
                var byteCode = (ShaderBytecode)compilationResult;

                if (string.IsNullOrEmpty(compilationResult.Message) == false)
                    ConsoleOutput.Warning("Compute Shader Linking Message: " + compilationResult.Message);

                var result = new GeneratedGeometryShader(_shaderConstantMapper);
                result.SetupGeometryShader(byteCode, _deviceContext);
                return result;
            }
            catch (CompilationException ex)
            {
                ConsoleOutput.Warning("Compute Shader compilation failure: " + ex.Message);
                // A null return signals failure to the caller, and exceptions other than
                // CompilationException pass through.
                return null;
            }

        }

    }
}
