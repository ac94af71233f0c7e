/*
 * Caches one DirectX texture per texture asset Guid, with the normal-map conversion flag as an
 * extra rebuild trigger. AcquireDirectXTextureWrapper creates or reuses an entry and calls
 * BuildDirectXTexture, which creates the device texture from the wrapper's loaded image or else
 * its asset texture, then converts a bump map to a normal map when asked. Handlers on each
 * wrapper's AssetUpdated and AssetDisposed events mark entries invalid or remove them. Device
 * loss, device disposal and a texture-data VRAM clean flush the whole cache. An image upload that
 * gives no usable texture stops later resolution attempts on that wrapper.
 */
using System;
using System.Collections.Generic;

using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.UI;

using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.Drawing.DeviceAssets
{
	public class TextureAssetStorage : ITextureAssetStorage
	{
		/// <summary>
		/// lastDoNormalMapConversion holds the conversion flag of the wrapper last checked for this
		/// entry, so a new wrapper instance with a different flag forces a rebuild.
		/// </summary>
		public class TextureEntry
		{
			public ITextureWrapper currentTextureWrapper { get; set; }
			public DirectXTextureWrapper directXTexture { get; set; }
			public Guid assetGuid { get; set; } = Guid.Empty;
			public bool invalidated { get; set; }

			public bool lastDoNormalMapConversion { get; set; }
		};

		readonly IDeviceContext deviceContext;
		readonly IDictionary<Guid, TextureEntry> textureStorage = new Dictionary<Guid, TextureEntry>();
		readonly INotifications notifications;

		public TextureAssetStorage( IDeviceContext deviceContext, INotifications notifications ) {
			this.deviceContext = deviceContext;
			this.notifications = notifications;

			deviceContext.DeviceDisposingEvent += new EventHandler( deviceContext_DeviceDisposing );
			deviceContext.DeviceLostEvent += new EventHandler( deviceContext_DeviceLost );
			deviceContext.CleaningVram += new EventHandler<CleaningVramEventArgs>( deviceContext_CleaningVram );
		}

		/// <summary>
		/// Asks each wrapper that already has a built DirectX texture to release its source image;
		/// the device textures stay cached.
		/// </summary>
		public void ReleaseLoadedImages()
		{
			foreach( TextureEntry te in textureStorage.Values )
				if( te.directXTexture != null )
					te.currentTextureWrapper.ReleaseImage();
		}

		/// <summary>
		/// True only when an entry exists for the Guid, its DirectX texture is built and it is not
		/// invalidated; nothing is built here.
		/// </summary>
		public bool IsDirectXTextureWrapperValid( ITextureWrapper texture ) {
			if( texture == null )
				return false;

			Guid freshGuid = texture.Guid;
			TextureEntry currentEntry;
			if( textureStorage.TryGetValue( freshGuid, out currentEntry ) ) {
				if( currentEntry.directXTexture == null )
					return false;

				if( currentEntry.invalidated )
					return false;
					
				return true;
			}

			return false;
		}

		/// <summary>
		/// Any non-null texture gets an entry; if the wrapper has neither image nor asset texture,
		/// null is returned, and since a null directXTexture triggers the build branch, each later
		/// call tries to build again.
		/// </summary>
		public DirectXTextureWrapper AcquireDirectXTextureWrapper( ITextureWrapper texture ) {
			if( texture == null )
				return null;
			

			Guid freshGuid = texture.Guid;

			TextureEntry currentEntry;
			if( textureStorage.TryGetValue( freshGuid, out currentEntry ) == false ) {
				currentEntry = new TextureEntry();
				currentEntry.currentTextureWrapper = texture;
				currentEntry.assetGuid = freshGuid;
				currentEntry.invalidated = true;
				currentEntry.lastDoNormalMapConversion = texture.DoNormalMapConversion;
				AttachToTexture( currentEntry );		
				textureStorage.Add( freshGuid, currentEntry );
			
			}

			// The flag comparison sits inside the instance-change branch, so it runs only when a
			// different wrapper object with the same Guid arrives.
			if( currentEntry.currentTextureWrapper != texture ) {
				DetachFromTexture( currentEntry );
				currentEntry.currentTextureWrapper = texture;
				AttachToTexture( currentEntry );
				if( currentEntry.lastDoNormalMapConversion != texture.DoNormalMapConversion ) {
					currentEntry.invalidated = true;
					currentEntry.lastDoNormalMapConversion = texture.DoNormalMapConversion;
				}
			}

			// The old DirectX texture is disposed before the rebuild so its device memory is
			// released first.
			if( currentEntry.invalidated || currentEntry.directXTexture == null ) {
				if( currentEntry.directXTexture != null ) {
					currentEntry.directXTexture.Dispose();
					currentEntry.directXTexture = null;
				}

				BuildDirectXTexture( texture, currentEntry );

				currentEntry.invalidated = false;
			}

			return currentEntry.directXTexture;
		}

		/// <summary>
		/// AssetImage takes precedence over AssetTexture; with neither, directXTexture is set to
		/// null.
		/// </summary>
		void BuildDirectXTexture( ITextureWrapper texture, TextureEntry entry )
		{
			if( entry.currentTextureWrapper.AssetImage != null )
			{
				entry.directXTexture = new DirectXTextureWrapper( texture.ToString() );
				entry.directXTexture.InitializeFrom( entry.currentTextureWrapper.AssetImage, deviceContext, this.notifications, !texture.DoNormalMapConversion );
				// On an unusable result the wrapper stops further resolution attempts and releases
				// its image, while the created DirectX wrapper stays in the entry and is what the
				// acquire call returns.
				if( entry.directXTexture.IsUsableTexture() == false ) {
					entry.currentTextureWrapper.DisallowResolutionAttempts = true;
					entry.currentTextureWrapper.ReleaseImage();
				}
			}
			else if( entry.currentTextureWrapper.AssetTexture != null )
			{
				entry.directXTexture = new DirectXTextureWrapper( texture.ToString() );
				entry.directXTexture.InitializeFrom( entry.currentTextureWrapper.AssetTexture );
			}
			else
				entry.directXTexture = null;

			// The conversion runs after creation for either source, and only when a texture
			// exists.
			if( entry.directXTexture != null && texture.DoNormalMapConversion )
				entry.directXTexture.ConvertFromBumpMapToNormalMap( deviceContext );
		}

		void DetachFromTexture( TextureEntry entry ) {
			entry.currentTextureWrapper.AssetUpdated -= new EventHandler( currentTextureWrapper_AssetUpdated );
			entry.currentTextureWrapper.AssetDisposed -= new EventHandler( currentTextureWrapper_AssetDisposed );
		}

		void AttachToTexture( TextureEntry entry ) {
			entry.currentTextureWrapper.AssetUpdated += new EventHandler( currentTextureWrapper_AssetUpdated );
			entry.currentTextureWrapper.AssetDisposed += new EventHandler( currentTextureWrapper_AssetDisposed );
		}

		/// <summary>
		/// Entries are removed along with their textures, and the wrappers are unsubscribed.
		/// </summary>
		void FlushAllTextures() {
			foreach( TextureEntry te in textureStorage.Values ) {
				DetachFromTexture( te );
				if( te.directXTexture != null ) {
					te.directXTexture.Dispose();
					te.directXTexture = null;
				}
			}

			textureStorage.Clear();
		}

		/// <summary>
		/// Disposes and removes a single entry; an unknown Guid does nothing.
		/// </summary>
		void FlushTexture( Guid guid ) {

			TextureEntry entry;
			if( textureStorage.TryGetValue( guid, out entry ) ) {

				if( entry.directXTexture != null ) {
					entry.directXTexture.Dispose();
					entry.directXTexture = null;
				}

				textureStorage.Remove( guid );
			}
		}

		void currentTextureWrapper_AssetDisposed( object sender, EventArgs e ) {
			// Casting to the IAssetWrapper interface accepts any wrapper type, unlike the mesh
			// storage's cast to a concrete class.
			IAssetWrapper asW = sender as IAssetWrapper;
			if( asW == null )
				return;

			FlushTexture( asW.Guid );
		}

		/// <summary>
		/// Only flags the entry; the rebuild waits for the next AcquireDirectXTextureWrapper call.
		/// </summary>
		void currentTextureWrapper_AssetUpdated( object sender, EventArgs e ) {
			IAssetWrapper asW = sender as IAssetWrapper;
			if( asW == null )
				return;

			TextureEntry currentEntry;
			if( textureStorage.TryGetValue( asW.Guid, out currentEntry ) )
				currentEntry.invalidated = true;
		}

		void deviceContext_DeviceLost( object sender, EventArgs e ) {
			FlushAllTextures();
		}

		void deviceContext_DeviceDisposing( object sender, EventArgs e ) {
			FlushAllTextures();
		}

		void deviceContext_CleaningVram( object sender, CleaningVramEventArgs e ) {
			// Texture data is flushed only when the clean request asks for it.
			if( e.CleanTextureData )
				FlushAllTextures();
		}
	}
}
