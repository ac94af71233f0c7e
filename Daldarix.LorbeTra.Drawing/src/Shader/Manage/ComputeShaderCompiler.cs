/*
 * Turns HLSL text into a ready compute shader. The text comes either from a string or from an
 * embedded assembly resource, is compiled against the cs_5_0 profile, and is then handed to a new
 * GeneratedComputeShader, which creates the device object and its constant map. Every shader built
 * by one instance shares the device context and constant mapper given to the constructor.
 * Compilation errors are logged as warnings and returned as null rather than thrown.
 */
using System.Text;
using System.IO;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.D3DCompiler;


namespace Daldarix.LorbeTra.Drawing.Shader.Manage
{
    public class ComputeShaderCompiler
    {
        readonly IGlobalDrawingSettings globalDrawingSettings;
        private readonly IShaderConstantMapper shaderConstantMapper;
        private readonly IDeviceContext deviceContext;

        public ComputeShaderCompiler(
            IGlobalDrawingSettings globalDrawingSettings,
            IDeviceContext deviceContext,
            IShaderConstantMapper shaderConstantMapper
            )
        {
            this.globalDrawingSettings = globalDrawingSettings;
            this.shaderConstantMapper = shaderConstantMapper;
            this.deviceContext = deviceContext;
        }

        /// <summary>
        /// The name is appended to the ComputeFX resource prefix with ".hlsl", so "Blur" looks up
        /// "Daldarix.LorbeTra.Drawing.Shader.ComputeFX.Blur.hlsl".
        /// </summary>
        public GeneratedComputeShader LoadComputeShaderFromLocalResource(string shadername)
        {
            // Only shaders embedded in the assembly that contains this class can be found this
            // way.
            return LoadComputeShaderFromResource(
                Assembly.GetExecutingAssembly(),
                "Daldarix.LorbeTra.Drawing.Shader.ComputeFX." + shadername + ".hlsl");
        }

        public GeneratedComputeShader CompileShaderText(string computeShaderText)
        {
            // Text passed in directly must define its entry point as ComputeShaderMain, whereas
            // resource text is compiled from main.
            return FromText(computeShaderText, "ComputeShaderMain");
        }

        public GeneratedComputeShader LoadComputeShaderFromResource(Assembly assembly, string resourcename)
        {
            // GetManifestResourceStream yields null when no resource has the given name, and the
            // using block disposes the stream once it has been read.
            using (Stream stream = assembly.GetManifestResourceStream(resourcename))
            {
                var raw = StreamOperations.StreamToByteArray(stream);
                // ASCII decoding turns each byte above 127 into a question mark, so shader files
                // must keep to plain ASCII.
                var shaderText = Encoding.ASCII.GetString(raw);
                return FromText(shaderText, "main");
            }
        }

        GeneratedComputeShader FromText(string shaderText, string entryPoint)
        {
            try
            {
                CompilationResult compilationResult;
                // The cs_5_0 profile should be used http://msdn.microsoft.com/en-us/library/windows/desktop/ff471474.aspx
                compilationResult = ShaderBytecode.Compile(shaderText, entryPoint, "cs_5_0");
                var byteCode = (ShaderBytecode)compilationResult;

                // The message is checked even after a successful compile, because the compiler
                // reports its warnings there.
                if (string.IsNullOrEmpty(compilationResult.Message) == false)
                    ConsoleOutput.Warning("Compute Shader Linking Message: " + compilationResult.Message);

                var result = new GeneratedComputeShader(shaderConstantMapper);
                result.SetupComputeShader(byteCode, deviceContext);
                return result;
            }
            catch (CompilationException ex)
            {
                ConsoleOutput.Warning("Compute Shader compilation failure: " + ex.Message);
                // Callers must check for null. Only CompilationException is caught, so a failure
                // inside SetupComputeShader still propagates.
                return null;
            }

        }

    }
}
