/*
 * Compiles HLSL vertex and pixel shader source into bytecode, using the profile versions and
 * preprocessor macros taken from the global drawing settings. The versions and macros are filled
 * in by HandleInitialize. It runs right away if a device already exists, or later when the
 * device-created event fires. CompileShaderText compiles the vertex stage first and the pixel
 * stage second, and stops at the first stage that fails.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using Device = SharpDX.Direct3D11.Device;

namespace Daldarix.LorbeTra.Drawing.Shader.Manage;

public class ShaderCompiler : IShaderCompiler
{
    /// <summary>
    /// These stay empty and defs stays null until HandleInitialize runs. A compile before any
    /// device exists therefore gets an empty profile and no macros.
    /// </summary>
    private string vs_ver = "";
    private string ps_ver = "";
    private ShaderMacro[] defs;

    private readonly IGlobalDrawingSettings globalDrawingSettings;

    public ShaderCompiler(IGlobalDrawingSettings globalDrawingSettings,
        IDeviceContext deviceContext)
    {
        this.globalDrawingSettings = globalDrawingSettings;

        // The handler is subscribed before the Device check. If no device exists yet,
        // initialization happens when one is created. If a device already exists, initialization
        // happens now and again on each later creation.
        deviceContext.DeviceCreatedEvent += deviceManager_DeviceCreated;
        if (deviceContext.Device != null)
        {
            HandleInitialize();
        }
    }


/////////////////////////////////////////////////////////////////////////////
// Full text compilation

    [SuppressMessage("ReSharper", "CommentTypo")]
    public bool CompileShaderText(string vertexshadertext, string pixelshadertext,
        out ShaderBytecode vertexShaderStream, out ShaderBytecode pixelShaderStream)
    {
        var messageOut = "";

        vertexShaderStream  = null;
        pixelShaderStream = null;

        using (new FunctionTimer("Compiling Vertex Shader", 50.0f))
        {
            try
            {
                // Each source must define an entry point named VertexShaderMain. The same eight
                // macros go to both stages.
                vertexShaderStream =
                    ShaderBytecode.Compile(vertexshadertext, "VertexShaderMain", vs_ver, ShaderFlags.OptimizationLevel3, EffectFlags.None, defs,
                        null, "unknown");
            }
            catch (CompilationException ex)
            {
                // Only CompilationException is caught and logged. Any other exception from the
                // compiler reaches the caller.
                ConsoleOutput.Warning("Vertex shader compilation failure: Version " + vs_ver);
                ConsoleOutput.Warning("Vertex Shader compilation failure: " + ex.Message);
                vertexShaderStream = null;
            }
        }

        // When the vertex stage fails, the method returns before compiling the pixel stage, so
        // pixelShaderStream stays null.
        if (vertexShaderStream == null)
        {
            ConsoleOutput.Error("Linking Vertex Shader: " + messageOut);
            return false;
        }
            
        if (messageOut.Length > 0)
        {
            ConsoleOutput.Warning("Vertex Shader Linking error: " + messageOut);
        }

        using (new FunctionTimer("Compiling Pixel Shader", 50.0f))
        {
            try
            {
                pixelShaderStream = ShaderBytecode.Compile(pixelshadertext, "PixelShaderMain", ps_ver, ShaderFlags.OptimizationLevel3, EffectFlags.None, defs,
                        null, "unknown");
            }
            catch (CompilationException ex)
            {
                ConsoleOutput.Warning("Pixel shader compilation failure: Version " + ps_ver);
                ConsoleOutput.Warning("Pixel Shader compilation failure: " + ex.Message);
                pixelShaderStream = null;
            }
        }

        if (pixelShaderStream == null)
        {
            ConsoleOutput.Error("Linking Pixel Shader error: " + messageOut);
            return false;
        }
            
        if (messageOut.Length > 0)
        {
            ConsoleOutput.Warning("Pixel Shader Linking Message: " + messageOut);
        }

        // Reaching this point means both out parameters hold compiled bytecode.
        return true;
    }

    private void deviceManager_DeviceCreated(object sender, DeviceEventArgs eventArgs)
    {
        HandleInitialize();
    }

    private void HandleInitialize()
    {
        // The versions are read only when a device appears. A later change to the settings takes
        // effect only after the next DeviceCreated event.
        vs_ver = globalDrawingSettings.VertexShaderVersion;
        ps_ver = globalDrawingSettings.PixelShaderVersion;

        // Builds eight macros: the two version strings, then a "1" or "0" flag per stage for
        // shader models 3, 4 and 5. For example, if only IsShaderModel5 is true, VS_5 and PS_5 are
        // "1" and the other four flags are "0". The same answer always sets both the VS and PS
        // flag of a model.
        defs = new ShaderMacro[8];

        defs[0].Name = "vs_ver";
        defs[0].Definition = vs_ver;

        defs[1].Name = "ps_ver";
        defs[1].Definition = ps_ver;

        defs[2].Name = "VS_3";
        defs[2].Definition = (globalDrawingSettings.IsShaderModel3()) ? "1" : "0";

        defs[3].Name = "PS_3";
        defs[3].Definition = (globalDrawingSettings.IsShaderModel3()) ? "1" : "0";

        defs[4].Name = "VS_4";
        defs[4].Definition = (globalDrawingSettings.IsShaderModel4()) ? "1" : "0";

        defs[5].Name = "PS_4";
        defs[5].Definition = (globalDrawingSettings.IsShaderModel4()) ? "1" : "0";

        defs[6].Name = "VS_5";
        defs[6].Definition = (globalDrawingSettings.IsShaderModel5()) ? "1" : "0";

        defs[7].Name = "PS_5";
        defs[7].Definition = (globalDrawingSettings.IsShaderModel5()) ? "1" : "0";
    }
}
