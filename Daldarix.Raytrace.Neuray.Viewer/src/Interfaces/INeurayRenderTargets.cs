/*
 * Describes the render targets behind a view, extending viewport information with change
 * notification and handing out one texture usage per buffer and layer.
 */
#region Using

using Daldarix.Common.Base.Types;

#endregion

namespace Daldarix.Raytrace.Neuray.Viewer.Interfaces
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface INeurayRenderTargets : Mapper.Interfaces.IViewportInformation, System.ComponentModel.INotifyPropertyChanged
	{
		Common.Interfaces.Neuray.IRenderTarget NormalModeTarget { get; }

		ICopiedRenderTargetProvider NormalModeCopy { get; }
		int PixelScale { get; set; }

		void InitializeTargets();
		void Shutdown();

		int GetBufferCount();
		int GetLayerCount(int bufferIndex);
		/// <summary>
		/// The two indices go to the texture usage, which reads that buffer and layer from the
		/// copied target on each upload.
		/// </summary>
		Drawing.NeurayRenderTargetTextureAssetUsage GetTextureAsset(int bufferIndex, int layerIndex);

		bool IsInitialized { get; }
	}

	#region Shader Constant Providers

	#region Neuray Render Target Offset Translators

	public delegate Color4F FloatTargetResolutionDelegate(float input);

	#endregion

	#endregion
}
