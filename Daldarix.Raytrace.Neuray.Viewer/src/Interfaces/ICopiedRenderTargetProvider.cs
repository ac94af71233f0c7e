/*
 * Exposes a copied render-target buffer and a frame counter; NeurayRenderTargetTextureAssetUsage
 * locks that buffer and re-uploads its texture whenever FrameCount passes its last copied frame.
 */
#region Using


#endregion

namespace Daldarix.Raytrace.Neuray.Viewer.Interfaces
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface ICopiedRenderTargetProvider
	{
		#region Properties

		Common.Interfaces.Neuray.IRenderTargetBuffer NeurayTargetBuffer { get; }
		int FrameCount { get; }

		#endregion

		#region Public Methods

		void Shutdown();
		void CopyFromNeuray(Common.Interfaces.Neuray.IRenderTarget renderTarget);
		void CopyFromNeurayAndFlipRB(Common.Interfaces.Neuray.IRenderTarget renderTarget);

		#endregion
	}
}
