using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.ComputeExecutors;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;
using SharpDX.DXGI;

namespace Daldarix.LorbeTra.Drawing.PassConstruction;

/// <summary>
/// White balance compute pass generator
/// </summary>
public class WhiteBalanceComputePassGenerator : PostProcessingMethodPassGenerator, IDisposable
{
    // METHODS

    #region Constructors

    /// <summary>
    /// Initialization constructor.
    /// Requires texture formats and resolution to build the rendertargets to their required sizes.
    /// </summary>
    /// <param name="resolution">Resolution of the texture</param>
    public WhiteBalanceComputePassGenerator(IDeviceAdapterContext deviceAdapterContext, Int2 resolution, 
        IPassGeneration passGeneration, IDeviceContext deviceContext, IToolKit toolKit, IDrawHelpers drawHelpers)
        : base(resolution, passGeneration, toolKit)
    {
        // The format is picked once here, and every later rebuild of the source target reuses it.
        this.deviceAdapterContext = deviceAdapterContext;
        worldRenderTargetFormat = GetWorldRenderTargetFormat(drawHelpers);
        Type = PostProcessingType.WhiteBalance;
        
        // Both targets must exist before RebuildTextures, which only initializes targets that are
        // not yet initialized.
        sourceMap = new RenderTarget("Post Process WhiteBalance Source");
        targetMap = new RenderTarget("Post Process WhiteBalance Target");
        RebuildTextures(deviceContext);

        // The handler rebuilds the source target whenever the antialiasing level changes.
        deviceAdapterContext.DeviceContext.GlobalDrawingSettings.PropertyChanged += GlobalDrawingSettingsPropertyChanged;
        IsComputeVersion = true;
    }

    private void GlobalDrawingSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if(e.PropertyName == "AntialiasingLevel")
        {
            // A new, uninitialized target is needed because RebuildTextures skips initialized
            // ones. The source then picks up the new antialiasing level. targetMap is left as it
            // is because it is built with level 0.
            sourceMap?.Dispose();
            sourceMap = new RenderTarget("Post Process WhiteBalance Source");
            RebuildTextures(deviceAdapterContext.DeviceContext);
        }
    }

    #endregion

    #region PassGenerator methods

	/// <summary>
	/// Generates a compute pass for gamma correction and a pass that draws its result
	/// </summary>
	public override IPassSequence GeneratePasses(BaseFrameContext frame, PostProcessingData postData)
	{
		PassSequence passSequence = new PassSequence();


		// Earlier stages render into the source texture, which the compute step then reads.
		passSequence.PassSequenceInput = GetSourceTexture();
		passSequence.SetContextToInputDelegate = SetInputPassRenderTarget;

        // The first pass only hosts the compute executor, which reads sourceMap and writes the
        // corrected image into targetMap.
        DrawingPass clearPass = new DrawingPass(frame, PassGeneration, DrawingPassTypes.PostProcess);
        clearPass.DrawingTarget.SetRenderTarget(targetMap, false);

        var gammaComputeExecutor = new GammaCorrectionComputeExecutor
        {
            Source = sourceMap,
            Target = targetMap,
            OutputGammaCorrection = postData.Gamma,
            OutputBrightness = postData.Brightness,
        };
        clearPass.DrawList.AddComputeExecutor(gammaComputeExecutor);

        // The second pass draws targetMap over a full-screen quad. It must be added after the
        // compute pass so it reads the finished result.
        DrawingPass copyPass = new DrawingPass(frame, PassGeneration, DrawingPassTypes.PostProcess);

		copyPass.DrawingCamera.BlockDistanceRecalculation = true;
        copyPass.DrawingTarget.ClearColor = new Color4(0, 200, 0, 0);
		copyPass.DrawingTarget.EnableClearColor = true;
		copyPass.DrawingTarget.EnableClearDepth = true;

		var gammaApply = new PostProcessMaterial();
        gammaApply.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.GammaApply;
		gammaApply.PostProcessMap = targetMap;
		copyPass.DrawList.AddDrawable(gammaApply, ToolKit.ScreenQuad, Matrix34.Identity);

		passSequence.Passes.Add(clearPass);
		passSequence.Passes.Add(copyPass);
		return passSequence;
	}

	/// <summary>
	/// Flushes out the textures specifically used by this process.
	/// Since the textures are owned by the passes, they will not be flushed out.
	/// </summary>
	public override void FlushTextures()
	{
        // Only the source's DirectX texture is released here; targetMap keeps its texture.
        sourceMap.DisposeDirectXTexture();
    }

	/// <summary>
	/// Re-creates textures
	/// </summary>
    public override void RebuildTextures(IDeviceContext deviceContext)
    {
        // The source uses the chosen world format and the current antialiasing level.
        if (!sourceMap.IsInitialized())
        {
            sourceMap.InitializeRenderTarget(Resolution, false, worldRenderTargetFormat, 
                deviceContext.GlobalDrawingSettings.AntialiasingLevel, deviceContext);
		}
		// The target is always 8-bit RGBA with antialiasing level 0, whatever format the source
		// uses.
		if (!targetMap.IsInitialized())
		{
			targetMap.InitializeRenderTarget(Resolution, false, Format.R8G8B8A8_UNorm, 
                0, true, deviceContext);
		}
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
				return sourceMap;
		}
		return null;
	}

	/// <summary>
	/// Gets the texture that can be grabbed and put into the pipeline as usage
	/// </summary>
	/// <returns>ITextureUsage</returns>
	public override RenderTarget GetSourceTexture()
	{
		return sourceMap;
	}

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
    #endregion

    // DATA

    private readonly IDeviceAdapterContext deviceAdapterContext;

    /// <summary>
    /// Cached formats
    /// </summary>
    private readonly Format worldRenderTargetFormat = Format.R8G8B8A8_UNorm;


    // INTERNAL DATA

    #region Resources
    /// <summary>
    /// Pass one texture
    /// </summary>
    private RenderTarget sourceMap;

    /// <summary>
    /// Pass two target texture
    /// </summary>
    private RenderTarget targetMap;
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
                deviceAdapterContext.DeviceContext.GlobalDrawingSettings.PropertyChanged -= GlobalDrawingSettingsPropertyChanged;
                sourceMap?.Dispose();
                targetMap?.Dispose();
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
