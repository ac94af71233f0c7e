#region Using

using System;
using System.IO;
using System.Threading;

using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using SlimDX;

using DxgiFormat = SlimDX.DXGI.Format;
using D3D11 = SlimDX.Direct3D11;

using Resource = SlimDX.Direct3D11.Resource;
using SlimDXTextureDescription = SlimDX.Direct3D11.Texture2DDescription;
using Usage = SlimDX.Direct3D11.ResourceUsage;

#endregion

namespace Daldarix.Raytrace.Neuray.Viewer.Drawing
{
	/// <summary>
	/// This is the base implementation of an ITextureUsage that allows the Neuray RenderTarget provided out of the RT maanger
	/// to be used as the texture in a D3DMaterial.
	/// </summary>
	public class NeurayRenderTargetTextureAssetUsage : ITextureUsage, IDisposable
	{
		/// <summary>
		/// Shared source of pixel data and frame count; every lock in this class is taken on its
		/// NeurayTargetBuffer, so the copier must lock the same object.
		/// </summary>
		private readonly ICopiedRenderTargetProvider targetProvider;
		private readonly int bufferIndex;
		private readonly int layerIndex;

		/// <summary>
		/// Created lazily in BuildTexture and released on resize, device loss, device disposal or
		/// Dispose; null means there is nothing to activate.
		/// </summary>
		private SlimDX.Direct3D11.Texture2D texture;
		/// <summary>
		/// Created on first activation and released together with the texture so it never outlives
		/// it.
		/// </summary>
		private SlimDX.Direct3D11.ShaderResourceView textureView;
		
		private TextureOperations texOps = new TextureOperations();
		private TextureSettings texSet = new TextureSettings();

		/// <summary>
		/// Starts at 1x1 so ResolutionSpread never divides by zero before the first build.
		/// </summary>
		private Int2 lastResolution = new Int2(1,1);

		/// <summary>
		/// -1 means no frame has been copied yet; any provider frame count of zero or more counts
		/// as newer.
		/// </summary>
		private int lastFrameCount = -1;
		private int targetFrameCount = -1;

		#region Constructor

		public NeurayRenderTargetTextureAssetUsage(ICopiedRenderTargetProvider targetProvider, int bufferIndex, int layerIndex)
		{
			this.targetProvider = targetProvider;
			this.bufferIndex = bufferIndex;
			this.layerIndex = layerIndex;

			// Communicate the attributes of the texture based on the context of its use.
			// Specifically, Neuray Render Targets require everything except color values
			// fit within the range of 0 to 1.
			texOps.FlipRB = true;

			// A negative T tile with a shift of 1 maps v to 1 - v, flipping the image vertically.
			texOps.TileT = -1;
			texOps.ShiftT = 1;

			// Clamp keeps bilinear sampling at the edges from wrapping onto the opposite border.
			texSet.AddressU = TextureAddress.Clamp;
			texSet.AddressV = TextureAddress.Clamp;
			texSet.BorderColor = Daldarix.Common.Base.Types.Color4.Black;
			texSet.Filter = TextureFilter.MinMagLinearMipPoint;
			texSet.MipBias = -1;

			texOps.EnableTransparencyFromAlpha = true;
			texOps.EnableTextureModulation = true;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns the resolution the last time a texture was built.
		/// </summary>
		public Int2 Resolution
		{
			get { return lastResolution; }
		}

		/// <summary>
		/// Half a texel and a full texel in UV units, e.g. 800x600 gives (0.000625, 0.000833,
		/// 0.00125, 0.00167).
		/// </summary>
		public Float4 ResolutionSpread
		{
			get
			{
				// Find texel spread
				var res = Resolution;
				return new Float4(0.5f / res.x, 0.5f / res.y, 1.0f / res.x, 1.0f / res.y);
			}
		}

		public int CurrentFrameCount
		{
			get { return lastFrameCount; }
		}

		public TextureOperations TextureOperations
		{
			get { return texOps; }
		}

		public TextureSettings TextureSettings
		{
			get { return texSet; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns true if the associated texture has been constructed.  When this is true, ActivateTexture will work.
		/// </summary>
		/// <returns></returns>
		public bool IsInitialized()
		{
			// True once the provider has copied at least one frame and a texture has been built
			// here.
			return texture != null && targetProvider.FrameCount > 0;
		}

		public bool IsUsableTexture()
		{
			// Usable only once a frame at least as new as the one requested in SetTargetFrameCount
			// has been copied.
			return (texture != null && lastFrameCount >= targetFrameCount);
		}

		public bool BufferIsInitialized()
		{
			// Get the neuray buffer
			var buffer = targetProvider.NeurayTargetBuffer;
			return buffer.Width > 0; 
		}

		/// <summary>
		/// BGRA can be used directly only if the device can both create it as a 2D texture and
		/// sample it in shaders.
		/// </summary>
		private bool IsBgrTexturesSupported(IDeviceContext deviceContext)
		{
			D3D11.FormatSupport supported = deviceContext.Device.CheckFormatSupport(DxgiFormat.B8G8R8A8_UNorm);
			var requiredMask = D3D11.FormatSupport.Texture2D | D3D11.FormatSupport.ShaderSampleIntrinsic;
			return (supported & requiredMask) == requiredMask;
		}

		/// <summary>
		/// Builds the texture from the Neuray render target, or refreshes its data when a new frame is available.
		/// </summary>
		/// <param name="deviceContext"></param>
		public void BuildTexture(IDeviceContext deviceContext)
		{
			// Neuray clears the texture when the RenderTarget is initialized / reinitialized.
			// Since different sized textures are supported by this class, and the size my Neuray changes.  We'll delete the texture and recreate it if necessary.
			// as Neuray does it's work asynchronously, we put a lock on the origin.
			Monitor.Enter(targetProvider.NeurayTargetBuffer);

			try
			{
				// Only delete the texture for certain changes
				if (texture != null)
				{
					// A size change means the old texture and view no longer fit the buffer; the
					// device handlers come off here and go back on when the texture is rebuilt, so
					// they are never attached twice.
					if (lastResolution.x != targetProvider.NeurayTargetBuffer.Width || 
						lastResolution.y != targetProvider.NeurayTargetBuffer.Height)
					{
						// If neuray changed the dimensions, remove our reference in order to rebuild the texture
						texture.Dispose();
						texture = null;

						if (textureView != null)
							textureView.Dispose();

						textureView = null;

						deviceContext.DeviceLostEvent -= deviceContext_DeviceLostEvent;
						deviceContext.DeviceDisposingEvent -= deviceContext_DeviceLostEvent;
					}
				}

				// if we haven't recorded the desired settings from Neuray, return
				if (targetProvider.NeurayTargetBuffer.Width <= 0 || targetProvider.NeurayTargetBuffer.Height <= 0)
					return;

				// A fresh texture is filled immediately and the method returns, so the frame check
				// below only covers an existing texture.
				if (texture == null)
				{
					// Handle POW2 texture padding
					int width = targetProvider.NeurayTargetBuffer.Width;
					int height = targetProvider.NeurayTargetBuffer.Height;
					if (deviceContext.GlobalDrawingSettings.ForcePow2Textures)
					{
						// The texture is padded, so the tile and shift shrink the UVs to the
						// written part, e.g. a 600 high buffer in a 1024 high texture gives TileT
						// -0.586 and ShiftT 0.586.
						width = 2*BasicMath.CalcClosestPowerOfTwoRoundDown(width);
						height = 2*BasicMath.CalcClosestPowerOfTwoRoundDown(height);
						
						TextureOperations.TileS = (float) targetProvider.NeurayTargetBuffer.Width / (float) width;
						TextureOperations.TileT = -(float) targetProvider.NeurayTargetBuffer.Height / (float) height;

						TextureOperations.ShiftT = 1 / ((float) height / (float) targetProvider.NeurayTargetBuffer.Height);
					}

					var texDescription = new SlimDXTextureDescription
					{
						ArraySize = 1,
						BindFlags = D3D11.BindFlags.ShaderResource,
						CpuAccessFlags = D3D11.CpuAccessFlags.Write,
						Height = height,
						MipLevels = 1,
						OptionFlags = D3D11.ResourceOptionFlags.None,
						SampleDescription = new SlimDX.DXGI.SampleDescription(1, 0),
						Usage = D3D11.ResourceUsage.Dynamic,
						Width = width
					};

					// Create the texture
					if (IsBgrTexturesSupported(deviceContext))
					{
						texDescription.Format = DxgiFormat.B8G8R8A8_UNorm;
						// The texture already stores BGR order, so the red and blue swap set in
						// the constructor is turned off.
						TextureOperations.FlipRB = false;
					}
					else
					{
						texDescription.Format = DxgiFormat.R8G8B8A8_UNorm;
					}

					texture = new SlimDX.Direct3D11.Texture2D(deviceContext.Device, texDescription);

					// Records the buffer size rather than the padded size, so resize checks
					// compare like with like.
					lastResolution = new Int2(targetProvider.NeurayTargetBuffer.Width, targetProvider.NeurayTargetBuffer.Height);

					deviceContext.DeviceLostEvent += deviceContext_DeviceLostEvent;
					deviceContext.DeviceDisposingEvent += deviceContext_DeviceLostEvent;

					// update the texture with the actual neuray data.
					UpdateTextureData(deviceContext);
					return;
				}

				// Update the texture if this is a new frame
				if (lastFrameCount < targetProvider.FrameCount)
				{
					UpdateTextureData(deviceContext);
				}
			}
			finally
			{
				Monitor.Exit(targetProvider.NeurayTargetBuffer);
			}
		}

		/// <summary>
		/// Also handles device disposal; the next BuildTexture then recreates the texture because
		/// it is null.
		/// </summary>
		private void deviceContext_DeviceLostEvent(object sender, EventArgs e)
		{
			if (texture != null)
				texture.Dispose();

			texture = null;

			if (textureView != null)
				textureView.Dispose();

			textureView = null;
		}

		/// <summary>
		/// Call this when the texture needs to be rebuilt.
		/// </summary>
		public void SetTargetFrameCount()
		{
			// If our target provider is null, don't do anything
			if (targetProvider == null)
				return;

			// Marks the frame the texture must reach before IsUsableTexture returns true.
			targetFrameCount = targetProvider.FrameCount;

			// If the texture has changed resolution, rebuild the texture.
			if (lastResolution.x != targetProvider.NeurayTargetBuffer.Width || 
				lastResolution.y != targetProvider.NeurayTargetBuffer.Height)
			{
			
				// A resolution change forces the next copy to count as new even if the frame count
				// has not moved.
				lastFrameCount = -1;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// This function actually updates the texture data - it does not rebuild the texture.
		/// </summary>
		/// <param name="deviceContext"></param>
		private void UpdateTextureData(IDeviceContext deviceContext)
		{
			// Monitor is reentrant, so this nested lock is allowed when called from BuildTexture.
			Monitor.Enter(targetProvider.NeurayTargetBuffer);

			try
			{
				// Determine texture dimensions
				int height = targetProvider.NeurayTargetBuffer.Height;
				int width = targetProvider.NeurayTargetBuffer.Width;

				System.IntPtr neurayData = targetProvider.NeurayTargetBuffer.GetData(bufferIndex, layerIndex);

				if (neurayData != System.IntPtr.Zero)
				{
					// WriteDiscard drops the previous contents, so every row must be rewritten on
					// each update.
					SlimDX.DataBox mappedData = deviceContext.ImmediateContext.MapSubresource(texture, 0, 0, D3D11.MapMode.WriteDiscard, SlimDX.Direct3D11.MapFlags.None);

					// Basic
					if (!deviceContext.GlobalDrawingSettings.ForcePow2Textures)
					{
						for (int y = 0; y < height; y++)
						{
							// Write one row at a time
							// Source pointer
							IntPtr src = new IntPtr(neurayData.ToInt64() + y*4*width);

							// Source rows are tightly packed at 4 bytes per pixel, but destination
							// rows are RowPitch apart, which may be wider.
							mappedData.Data.Seek(y * mappedData.RowPitch, System.IO.SeekOrigin.Begin);
							
							// Write the needed data to the correct location
							mappedData.Data.WriteRange(src, 4 * width);
						}
					}
						// POW2 texture support.
					else
					{
						for (int y = 0; y < height; y++)
						{
							// Write in X, then pad these dimension out to the next row.
							int totalWriteAmt = 4*width;
							IntPtr src = new IntPtr(neurayData.ToInt64() + y*4*width);

							// Write to the left most in the texture.
							mappedData.Data.WriteRange(src, totalWriteAmt);

							// Move past the padded data.  We add the margin to the row pitch and write that much instead.
							mappedData.Data.Seek(mappedData.RowPitch - totalWriteAmt, SeekOrigin.Current);
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(targetProvider.NeurayTargetBuffer);
			}

			// Unmap the texture data so it can be used again (by the GPU)
			deviceContext.ImmediateContext.UnmapSubresource(texture, 0);

			// Mark the last frame we actually got data for.
			lastFrameCount = targetProvider.FrameCount;
		}
		
		/// <summary>
		/// This function meant to be used when rendering geometry using this texture, it automates the process of activating the texture. 
		/// </summary>
		/// <param name="deviceContext"></param>
		/// <param name="textureslot"></param>
		/// <param name="samplerslot"></param>
		public void ActivateTexture(IDeviceContext deviceContext, int textureslot, int samplerslot)
		{
			// Builds the sampler from the current TextureSettings, so changes to them apply on the
			// next activation.
			var samplerDesc = new SlimDX.Direct3D11.SamplerDescription
			{
				AddressU = DirectXConversionHelpers.ToSlimDX(TextureSettings.AddressU),
				AddressV = DirectXConversionHelpers.ToSlimDX(TextureSettings.AddressV),
				AddressW = DirectXConversionHelpers.ToSlimDX(TextureSettings.AddressW),
				BorderColor = new SlimDX.Color4(TextureSettings.BorderColor.ToInt()),
				ComparisonFunction = D3D11.Comparison.Always,
				Filter = DirectXConversionHelpers.ToSlimDX(TextureSettings.Filter),
				MaximumAnisotropy = 16,
				MaximumLod = Single.MaxValue,
				MinimumLod = 0.0f,
				MipLodBias = TextureSettings.MipBias,
			};

			// Throws if BuildTexture has not created a texture yet.
			ActivateTexture(textureslot, samplerslot, deviceContext, samplerDesc);
		}
		
		/// <summary>
		/// Makes texture availible for boundTexture[textureslot] to be read in a shader
		/// Currently only implemented for PixelShaders, but should be trivial to implement blanketly or for all context types
		/// </summary>
		/// <param name="textureunit"></param>
		/// <param name="samplerslot"></param>
		/// <param name="deviceContext"></param>
		/// <param name="samplerDesc"></param>
		public void ActivateTexture(int textureunit, int samplerslot, IDeviceContext deviceContext, SlimDX.Direct3D11.SamplerDescription samplerDesc)
		{
			// Verify initialized
			if (texture == null)
				throw new ApplicationException("Attempted to activate an uninitialized RenderTarget.");

			// Create a sampler
			var sampleState = SlimDX.Direct3D11.SamplerState.FromDescription(deviceContext.Device, samplerDesc);

			// Create the view if needed
			if (textureView == null)
			{
				textureView = new SlimDX.Direct3D11.ShaderResourceView(deviceContext.Device, texture);
			}

			// Apply
			deviceContext.ImmediateContext.PixelShader.SetSampler(sampleState, samplerslot);
			// The pipeline keeps its own reference to the bound sampler.
			sampleState.Dispose();
			// Binds only to the pixel shader stage.
			deviceContext.ImmediateContext.PixelShader.SetShaderResource(textureView, textureunit);
		}

		/// <summary>
		/// Make sure we dispose of the texture when it is no longer needed.
		/// </summary>
		public void Dispose()
		{
			if (texture != null)
				texture.Dispose();

			texture = null;

			if (textureView != null)
				textureView.Dispose();

			textureView = null;
		}

		#endregion
	}
}
