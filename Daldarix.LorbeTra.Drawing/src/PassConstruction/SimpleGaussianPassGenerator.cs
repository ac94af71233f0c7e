using System;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;
using SharpDX.DXGI;

namespace Daldarix.LorbeTra.Drawing.PassConstruction;

/// <summary>
/// Simple 3-tap gaussian pass generator
/// </summary>
public class SimpleGaussianPassGenerator : PostProcessingMethodPassGenerator, IDisposable
{
	// METHODS

	#region Constructors

	/// <summary>
	/// Initialization constructor.
	/// Requires texture formats and resolution to build the rendertargets to their required sizes.
	/// </summary>
	/// <param name="resolution">Resolution of the texture</param>
	public SimpleGaussianPassGenerator(Int2 resolution, IPassGeneration passGeneration, 
		IDeviceContext deviceContext, IToolKit toolKit, IDrawHelpers drawHelpers)
		: base(resolution, passGeneration, toolKit)
	{
		worldRenderTargetFormat = GetWorldRenderTargetFormat(drawHelpers);
		Type = PostProcessingType.SimpleGaussian;

        // The flag only chooses which message is printed; the steps below are the same either way.
        bool manualBilinearFilteringRequired = !deviceContext.IsDX10Capable;

        if (manualBilinearFilteringRequired)
        {
            ConsoleOutput.Print("PostProcessingHDR pass: Requires manual bilinear filtering.");
		}
		else
		{
			ConsoleOutput.Print("PostProcessingHDR pass: Does not require manual bilinear filtering.");
		}

		// Step 0 blurs horizontally and step 1 vertically, and each step gets its own material.
		int numPasses = 2;
		Steps = new PassData[numPasses];
		for (int i = 0; i < numPasses; ++i)
		{
			Steps[i] = new PassData();
			Steps[i].PP = new PostProcessMaterial();
		}

		// The target must exist before RebuildTextures initializes it and before step 0 references
		// it.
		sourcemap = new RenderTarget("Post Process Bloom Source Texture");
        RebuildTextures(deviceContext);

        // Blur Horizontal
        Steps[0].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.GaussianBlurX3tapX;
        // Only the horizontal step reads sourcemap directly.
        Steps[0].PP.PostProcessMap = sourcemap;
        Steps[0].UseTarget = null;
        Steps[0].PassResolution = resolution;
        Steps[0].Format = worldRenderTargetFormat;

        // Blur Vertical
		Steps[1].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.GaussianBlurY3tapY;
		Steps[1].UseTarget = null;
        // Step 1 has no PostProcessMap of its own and takes its input through UseTemporarySource,
        // so the two steps must stay in this order.
        Steps[1].UseTemporarySource = true;
		Steps[1].PassResolution = resolution;
		Steps[1].Format = worldRenderTargetFormat;

	}

	/// <summary>
	/// Flushes out the textures specifically used by this process.
	/// Since the textures are owned by the passes, they will not be flushed out.
	/// </summary>
	public override void FlushTextures()
	{
		// Only sourcemap's DirectX texture is released; the step materials are left as they are.
		sourcemap.DisposeDirectXTexture();
	}

	/// <summary>
	/// Re-creates textures
	/// </summary>
	public override void RebuildTextures(IDeviceContext deviceContext)
	{
		// Initialization happens only once, using the antialiasing level current at the time of
		// the call.
		if (!sourcemap.IsInitialized())
		{
			sourcemap.InitializeRenderTarget(Resolution, false, worldRenderTargetFormat, 
                deviceContext.GlobalDrawingSettings.AntialiasingLevel, deviceContext);
		}
	}

	/// <summary>
	/// Gets the texture that can be grabbed and put into the pipeline as usage
	/// </summary>
	/// <returns>ITextureUsage</returns>
	public override RenderTarget GetSourceTexture()
	{
		return sourcemap;
	}

	/// <summary>
	/// Specifies how many textures are used for overlaying information
	/// </summary>
	public override int GetNumOverlayTextures()
	{
		return 1;
	}

	/// <summary>
	/// Gets an overlay texture for display
	/// </summary>
	/// <param name="index"></param>
	/// <returns></returns>
	public override ITextureUsage GetOverlayTexture(int index)
	{
		// Only index 0 exists, matching GetNumOverlayTextures; any other index returns null.
		switch (index)
		{
			case 0:
				return sourcemap;
		}
		return null;
	}

	#endregion

	// METHODS

    /// <summary>
    /// Initial check to see if the device can even swim.
    /// </summary>
    /// <param name="drawHelpers"></param>
    /// <returns>Format - the texture format the user wants.</returns>
    private static Format GetWorldRenderTargetFormat(IDrawHelpers drawHelpers)
    {
        // NOTE: Some cards fail to pass with 'RenderTarget.AntiAliasOn = false'
        // while still being able to render to AA textures (e.g. GF6800)
        // workaround: always test with 'AntiAliasOn = false'
        if (drawHelpers.CanRenderTo(Format.R16G16B16A16_Float, false))
        {
            // Order of preference: 16-bit float, then 32-bit float, then 8-bit RGBA.
            return Format.R16G16B16A16_Float;
        }
        else if (drawHelpers.CanRenderTo(Format.R32G32B32A32_Float, false))
        {
            return Format.R32G32B32A32_Float;
        }
        else
        {
            // Make sure we can render to A8R8G8B8, which is required
            drawHelpers.CanRenderTo(Format.R8G8B8A8_UNorm, false);
            // 8-bit RGBA is returned whatever the check above reports.
            return Format.R8G8B8A8_UNorm;
        }
    }

	// DATA

	/// <summary>
	/// Cached formats
	/// </summary>
	private readonly Format worldRenderTargetFormat = Format.R8G8B8A8_UNorm;


	// INTERNAL DATA

	#region Resources
	/// <summary>
	/// Render target bloom from here, also used for overlay in the PassSequence
	/// </summary>
	private readonly RenderTarget sourcemap;
	#endregion

	#region IDisposable Support
	private bool _disposedValue = false;

	protected virtual void Dispose(bool disposing)
	{
		// The flag makes repeated Dispose calls do nothing.
		if (!_disposedValue)
		{
			if (disposing)
			{
				sourcemap?.Dispose();
			}

			_disposedValue = true;
		}
	}
	public void Dispose()
	{
		// Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in "Dispose(bool disposing)" oben ein.
		Dispose(true);
		GC.SuppressFinalize(this);
	}
	#endregion
}
