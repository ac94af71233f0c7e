using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;

namespace Daldarix.Raytrace.Neuray.Viewer.View
{
	/// <summary>
	/// Keeps a copy of the last finished frame of a render target, so the drawing thread can read it
	/// while the renderer goes on. Copies and readers lock the buffer.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public class CopiedRenderTargetProvider : ICopiedRenderTargetProvider
	{
		public CopiedRenderTargetProvider(INeurayProvider neurayProvider)
		{
			NeurayTargetBuffer = neurayProvider.Neuray.CreateRenderTargetBuffer();
		}

		public IRenderTargetBuffer NeurayTargetBuffer { get; private set; }

		/// <summary>
		/// 0 until the first copy; each copy adds one.
		/// </summary>
		public int FrameCount { get; private set; }

		public void Shutdown()
		{
			lock (NeurayTargetBuffer)
			{
				NeurayTargetBuffer.Dispose();
			}
		}

		public void CopyFromNeuray(IRenderTarget renderTarget)
		{
			Copy(renderTarget, false);
		}

		public void CopyFromNeurayAndFlipRB(IRenderTarget renderTarget)
		{
			Copy(renderTarget, true);
		}

		private void Copy(IRenderTarget renderTarget, bool swapRedAndBlue)
		{
			lock (NeurayTargetBuffer)
			{
				lock (renderTarget)
				{
					NeurayTargetBuffer.StoreFromRenderTarget(renderTarget, swapRedAndBlue);
				}
				FrameCount++;
			}
		}
	}
}
