/*
 * Wraps one GPU texture, built either from a ready BaseTexture or by translating an Image through
 * an ImageTranslatorTexture on the device thread, and binds it to pixel or compute shader slots.
 * Each built texture is registered with VramTracker under the wrapper's description.
 * DisposeTexture unregisters and disposes it, both before a rebuild from an Image and on Dispose.
 * Both activation methods require a built texture and create a fresh shader resource view on each
 * call.
 */
using System;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Exchange.Imaging.Types;
using SharpDX.Direct3D11;

namespace Daldarix.LorbeTra.Drawing.Low
{
	[Serializable]
	public class DirectXTextureWrapper : IDisposable, IDirectXTextureWrapper
	{
	    private const int DefaultDPI = 96;

		private BaseTexture texture;
		public BaseTexture Texture
		{
			get { return texture; }
		}

		public Int2 Resolution
		{
			get
			{
				return texture.Resolution;
			}
		}

	    public Float4 ResolutionSpread
	    {
	        get
	        {
	            var imageResolution = Resolution;
	            // Half-texel and full-texel sizes in texture coordinates. For example, a 256x128
	            // texture gives (0.001953125, 0.00390625, 0.00390625, 0.0078125).
	            return new Float4(0.5f / imageResolution.x, 0.5f / imageResolution.y, 1f / imageResolution.x, 1f / imageResolution.y);
	        }
	    }

		static ILog log = LogManager.GetLogger();

		private readonly string description = "";

		public DirectXTextureWrapper(string description)
		{
			this.description = description;
			textureTranslator = new ImageTranslatorTexture();
		}

		readonly ImageTranslatorTexture textureTranslator;

		public void InitializeFrom(BaseTexture texture)
		{
		    this.texture = texture;
		    ConsoleOutput.Debug("Created Texture: " + texture.Resolution.X + ", " + texture.Resolution.Y + ".");
		    VramTracker.AddBaseTexture(texture, description);
		}

	    public void InitializeFrom(Image image, IDeviceContext deviceContext, INotifications notifications, bool allowCompression)
		{
			// Asserts the call is on the device thread before any texture is released or created.
			deviceContext.AssertIsDeviceThread();

			ConsoleOutput.Debug("Created Texture: " + image.PrimaryImageBuffer.Width + ", " + image.PrimaryImageBuffer.Height + ".");
			// The previous texture is released first, so after a failed translation texture stays
			// null and IsUsableTexture returns false.
			DisposeTexture();

			textureTranslator.AllowTextureCompression = allowCompression;
		    textureTranslator.DeviceContext = deviceContext;
			using (new FunctionTimer("TextureTranslation", 0f))
			{
				try
				{
					texture = textureTranslator.Translate(image, null, DefaultDPI);
				}
				catch (Exception e)
				{
					log.Warn(e.Message);

					// Every failure is logged, but the user is notified only when the image
					// exceeds the largest resolution the translator reports. The return also skips
					// VramTracker registration.
					var maxImageResolution = textureTranslator.GetMaxImageResolution();
					if (image.Width > maxImageResolution.X ||
					    image.Height > maxImageResolution.Y)
					{
						var messageText = string.Format(LocalizationResources.DrawingResources.DrawingResource.DirectXTextureWrapper_Image_larger_resolution_than_graphics_card_NotificationText, maxImageResolution.x, maxImageResolution.y);
						notifications.Show(messageText, NotificationButtons.OK, NotificationTypes.AssetLoadingError);
					}
					return;
				}
			}

			// Guards registration in case the translator produced no texture.
			if (texture != null)
			{
				VramTracker.AddBaseTexture(texture, description);
			}
		}

		public void ConvertFromBumpMapToNormalMap(IDeviceContext deviceContext)
		{
		    if (texture == null)
		    {
		        return;
		    }

		    // Only Texture2DAdapter textures are converted; any other kind is left unchanged
		    // without error.
		    if (texture is Texture2DAdapter)
			{
                Texture2DAdapter texture2D = (Texture2DAdapter)texture;
			    texture2D.ComputeNormalMap(deviceContext);
			}
		}

        public void SaveDXImageTo(IDeviceContext deviceContext, string filename)
		{
		    if (texture != null && texture as Texture2DAdapter != null)
		    {
                Texture2D texture2D = (texture as Texture2DAdapter).TextureResource;
                // Written in DDS format whatever extension the filename has. Nothing happens when
                // the texture is not a Texture2DAdapter.
                Texture2DUtils.SaveTextureToFile(deviceContext.Device, deviceContext.ImmediateContext, texture2D, SharpDX.Direct3D9.ImageFileFormat.Dds, filename);
		    }
		}

		SharpDX.Direct3D11.ShaderResourceView shaderResourceView;

	    public void ActivateTexture(int textureunit, int samplerunit, IDeviceContext deviceContext, SamplerStateDescription sd)
		{
			if (texture == null)
			{
				throw new ApplicationException("Texture has not been built prior to activate.");
			}

            // A new sampler state is built from the description on every activation.
            var samplerState = new SamplerState(deviceContext.Device, sd);

			// The field keeps only the most recently generated view, and that view is the one
			// Dispose releases.
			shaderResourceView = texture.GenerateShaderResourceView(deviceContext);

            deviceContext.ImmediateContext.PixelShader.SetSampler(samplerunit, samplerState);
            deviceContext.ImmediateContext.PixelShader.SetShaderResource(textureunit, shaderResourceView);
		}

		public void ActivateTextureForCompute(int textureunit, int samplerunit, IDeviceContext deviceContext, SamplerStateDescription ssd = default)
		{
			if (texture == null)
			{
				throw new ApplicationException("Texture has not been built prior to activate.");
			}

			shaderResourceView = texture.GenerateShaderResourceView(deviceContext);

			// Passing -1 for either unit skips that binding. An omitted ssd is the default
			// SamplerStateDescription.
			if (samplerunit != -1)
			{
                var samplerState = new SamplerState(deviceContext.Device, ssd);
				deviceContext.ImmediateContext.ComputeShader.SetSampler(samplerunit, samplerState);
			}

			if (textureunit != -1)
			{
                deviceContext.ImmediateContext.ComputeShader.SetShaderResource(textureunit, shaderResourceView);
			}
		}

	    public bool IsUsableTexture()
		{
			return texture != null;
		}

	    #region IDisposable implementation

		private bool _disposed;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// GPU objects are released only when disposing is true, so the finalizer path releases
		/// nothing. A repeated call returns early through _disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				DisposeTexture();

				if (shaderResourceView != null)
				{
					shaderResourceView.Dispose();
					shaderResourceView = null;
				}
			}

			_disposed = true;
		}

		private void DisposeTexture()
		{
			if (texture != null)
			{
				VramTracker.RemoveBaseTexture(texture, description);
				texture.Dispose();
			}
			// Clearing the reference even when it was already null lets DisposeTexture run safely
			// several times.
			texture = null;
		}

		#endregion
	}
}
