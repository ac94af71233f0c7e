/*
 * Turns an inventory texture model into exporter TextureData by copying its combined texture
 * operations and sampler settings and choosing a file source for the image. BuildTextureData uses
 * the model's URI when the file system can give a path, otherwise the project asset store path,
 * and may write the image to a temporary file. When compute shaders are enabled and tone mapping
 * is needed, the image is converted on the GPU, saved, and cached by source image, flags and
 * tone-map data, so repeat requests reuse one file and guid. EnableCleanupTextures must be called
 * before building for temp files to be recorded; CleanupTempTextures deletes them and empties that
 * cache.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Import.Utility;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Image.TextureImageConversion;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.ComputeExecutors;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.Export.SceneAssembly
{
	public class TextureDataBuilder
	{
		private readonly IProjectPackageDataStoreProvider projectDataStoreProvider;
		private readonly IUriFileSystem uriFileSystem;
		private readonly ITempDirectoryManager tempDirectoryManager;
		private readonly IImageManager imageManager;
		/// <summary>
		/// Null until EnableCleanupTextures runs; while null, written temp files are not recorded
		/// because the adds go through ?., and CleanupTempTextures does nothing.
		/// </summary>
		private List<Uri> temporaryTextures;
		/// <summary>
		/// Service lookup used to fetch the asset accessor, drawing and user settings, and the
		/// device manager.
		/// </summary>
		private readonly IContext _context = null;

		#region Constructor

		public TextureDataBuilder(IContext context, IProjectPackageDataStoreProvider projectDataStoreProvider,
			IUriFileSystem uriFileSystem, ITempDirectoryManager tempDirectoryManager, IImageManager imageManager)
		{
			_context = context;
			this.projectDataStoreProvider = projectDataStoreProvider;
			this.imageManager = imageManager;
			this.tempDirectoryManager = tempDirectoryManager;
			this.uriFileSystem = uriFileSystem;
		}

		#endregion

		#region Normal Map Conversion Helpers


		/// <summary>
		/// Returns ToneMapping, the only flag set here, when the operations need tone mapping, have
		/// a colour gain other than one, or invert; otherwise zero, which BuildTextureData reads as
		/// no GPU conversion. For example a ColorGain of (1, 1, 0.5) alone yields ToneMapping.
		/// </summary>
		private TextureMappingImageConversion DetermineTextureConversionRequirements(TextureOperations ops)
		{
			TextureMappingImageConversion conversionFlags = 0;

			if( ops.RequiresToneMapping() || ops.ColorGain != Float3.One || ops.EnableInversion )
			{
				conversionFlags |= TextureMappingImageConversion.ToneMapping;
			}

			return conversionFlags;
		}

		/// <summary>
		/// Copies the tone-mapping parameters from the operations; OutputBlack and OutputWhite are
		/// not taken from them, so they keep the values the new instance starts with.
		/// </summary>
		private TextureMappingImageConversionToneMappingData DetermineToneMapData(TextureOperations ops)
		{
			TextureMappingImageConversionToneMappingData ret = new TextureMappingImageConversionToneMappingData
			{
				Amplification = ops.Amplification,
				Hue = ops.Hue,
				Saturation = ops.Saturation,
				Value = ops.Value,
				InputBlack = ops.InputBlack,
				InputGamma = ops.InputGamma,
				InputWhite = ops.InputWhite,
				ContrastFactor = ops.ContrastFactor,
				ColorGain = ops.ColorGain
			};

			// Inversion is done by swapping the output black and white levels, so the mapping runs
			// from white down to black.
			if( ops.EnableInversion )
			{
				var output = ret.OutputBlack;
				ret.OutputBlack = ret.OutputWhite;
				ret.OutputWhite = output;
			}

			return ret;
		}

		#endregion

		/// <summary>
		/// Replaces any existing list, so files recorded in an earlier list are no longer deleted
		/// by cleanup; call this before BuildTextureData for its temp files to be tracked.
		/// </summary>
		public void EnableCleanupTextures()
		{
			temporaryTextures = new List<Uri>();
		}

		/// <summary>
		/// Deletes each recorded file, swallowing SystemException so one failure does not stop the
		/// rest, then drops the list and empties the conversion cache so no cached entry points at
		/// a deleted file. When tracking was never enabled the cache is left as it is.
		/// </summary>
		public void CleanupTempTextures()
		{
			if( temporaryTextures != null )
			{
				foreach( var tempFile in temporaryTextures )
				{
					try
					{
						// Turns the URI path into a Windows path by swapping slashes for
						// backslashes and only %20 for a space, so C:/tmp/a%20b.png becomes
						// C:\tmp\a b.png.
						File.Delete(tempFile.AbsolutePath.Replace('/', '\\').Replace("%20", " "));
					}
					catch( SystemException )
					{
					}
				}
				temporaryTextures.Clear();
				temporaryTextures = null;
				_convertedImageEntryToGuidStringMap.Clear();
			}
		}

		/// <summary>
		/// Returns null for a null model or when its asset is not an ITextureWrapper. Source starts
		/// as the model's URI or the asset store path and is replaced by a temp file when a GPU
		/// conversion or a store copy is written.
		/// </summary>
		public TextureData BuildTextureData(IInventoryTextureDataModel textureDataModel, TextureOperations textureOperations)
		{
			if( textureDataModel == null )
			{
				return null;
			}

			if( _context.Get<IAssetAccessor>().GetAsset(textureDataModel) is ITextureWrapper textureWrapper )
			{
				string newFileName = null;
				bool shouldSaveToDisk = false; // Only save to disk when we're going to use conversion/other operations, AND also in the case where the file isn't already on disk.

				var textureData = new TextureData();
				// The model's own operations are combined with the caller's, and the combined set
				// also drives the conversion checks below.
				var combinedTextureOperations = TextureOperations.CombineTextureOperations(textureDataModel.TextureOperations, textureOperations);
				CopyFromTextureOperationsToTextureData(combinedTextureOperations, textureData);
				CopyFromTextureSettingsToTextureData(textureDataModel.TextureSettings, textureData);
				textureData.IsActive = textureDataModel.Active;
				// The guid starts as the model's and is replaced only when a converted file is
				// used.
				textureData.guid = textureDataModel.Guid;

				var uriImageHandle = textureDataModel.AssetHandle as UriImageHandle;
				// A URI the file system can resolve is used in place and nothing is saved, unless
				// the GPU path below converts it.
				if ( uriImageHandle != null && ( uriImageHandle.Uri != null) &&  ( uriFileSystem.CanProvideFilePath( uriImageHandle.Uri )))
				{
					// uriImageHandle.Uri is non-null
					// AND URI FS says it can give us the file path
					textureData.Source = uriImageHandle.Uri;
				}
				else if( projectDataStoreProvider.ProjectDataStore.AssetStore.ContainsKey( textureDataModel.AssetHandle ) ) // If the image is in the Project Asset Store
				{
					// Store items are marked for copying to a temp file; the GPU path below clears
					// this mark when it writes its own file.
					shouldSaveToDisk = true;

					string localPath = projectDataStoreProvider.ProjectDataStore.AssetStore.GetPathToItem( textureDataModel.AssetHandle );

					if( !string.IsNullOrEmpty( localPath ))
					{
						textureData.Source = new Uri( localPath );

						// When the handle has a URI its file name is reused for the temp copy; if
						// extracting it throws, the error is swallowed and the fall-through below
						// names the file from the store path.
						if( uriImageHandle != null && uriImageHandle.Uri != null )
						{
							string outputPath = tempDirectoryManager.GenerateTempPath();

							try
							{
								string mapFilename = uriImageHandle.Uri.ExtractFilenameWithoutPath();
								newFileName = Path.Combine( outputPath, mapFilename );
							}
							catch
							{
							}
						}						
					}
				}

				// Picks a temp file name from the current source when no earlier branch chose one.
				// It is skipped when no source has been set by then.
				if(newFileName == null)
				{
					string outputPath = tempDirectoryManager.GenerateTempPath();

					// This is the "fall through" case where the texture doesn't fall into one of the above cases.
					if( textureData.Source != null && !string.IsNullOrEmpty( textureData.Source.LocalPath ))
					{
						// Only the file name is kept and joined to a fresh temp directory, so a
						// source ending in brick.png with temp directory T gives T\brick.png.
						string mapFilename = textureData.Source.ExtractFilenameWithoutPath();
						newFileName = Path.Combine( outputPath, mapFilename );
					}
				}

				var globalDrawingSettings = _context.Get<IGlobalDrawingSettings>();
				IUserSettings settings = _context.Get<IUserSettings>();
				// GPU conversion needs both the global compute-shader switch and the user's
				// image-conversion setting.
				if( globalDrawingSettings.EnableComputeShaders && settings.UseComputeShadersForImageConversion )
				{
					var sourceImage = textureWrapper.AssetImage;

					var adapterContext = _context.Get< LorbeTra.Drawing.Interfaces.IDeviceManager >().GetDeviceContextForTarget( null );
					var computeExecutor = adapterContext.Get<TextureImageConversionComputeExecutor>();

					var conversions = DetermineTextureConversionRequirements( combinedTextureOperations );
					// Conversion runs only when tone mapping is needed and a temp name exists; it
					// then writes its own file, so the plain copy below is cancelled.
					if( conversions != 0 && newFileName != null )
					{
						shouldSaveToDisk = false;

						// RGBE expansion is read from the caller's operations, not from the
						// combined set used elsewhere.
						bool rgbeExpansion = textureOperations.EnableRGBEExpansion;
						Daldarix.Exchange.Imaging.Types.ImageBufferFormat overrideFormat = 0;
						// ARGB8 sources get RGBE expansion when asked; DXT sources are
						// decompressed and the output forced to ARGB8, so the saved file is
						// uncompressed.
						if((sourceImage.PrimaryImageBuffer.Format == Daldarix.Exchange.Imaging.Types.ImageBufferFormat.ARGB8) && rgbeExpansion)
						{
							conversions |= TextureMappingImageConversion.RgbeExpand;
						}
						else if( sourceImage.PrimaryImageBuffer.Format == Daldarix.Exchange.Imaging.Types.ImageBufferFormat.DxtCompressed )
						{
							overrideFormat = Daldarix.Exchange.Imaging.Types.ImageBufferFormat.ARGB8;
							conversions |= TextureMappingImageConversion.DxtDecompress;
						}

						// The target buffer takes the override format when one is set, else the
						// source's format, and keeps the source's size.
						Daldarix.Exchange.Imaging.Types.Image targetImage = new Daldarix.Exchange.Imaging.Types.Image
						{
							PrimaryImageBuffer = new Daldarix.Exchange.Imaging.Types.ImageBuffer( overrideFormat != 0 ? overrideFormat : sourceImage.PrimaryImageBuffer.Format, sourceImage.PrimaryImageBuffer.Width, sourceImage.PrimaryImageBuffer.Height )
						};

						var toneMapData = DetermineToneMapData( combinedTextureOperations );
						// The key holds the source image by reference plus the flags and tone-map
						// data, so one image with the same settings is converted only once while
						// the cache lives.
						var convertedImageEntry = new ConvertedImageEntry( sourceImage, conversions, toneMapData );
						// A hit reuses the earlier file and its guid, so textures sharing one
						// conversion point at the same file and are not saved again.
						if(_convertedImageEntryToGuidStringMap.TryGetValue( convertedImageEntry, out var guidAndString ))
						{
							textureData.guid = guidAndString.guid;
							textureData.Source = new Uri(guidAndString.tempFile);
						}
						else
						{
							// The executor is set up with the final flags, including any RGBE or
							// DXT additions, before any Execute call.
							computeExecutor.Setup( conversions );

							// Normal maps are converted from the source image; other textures use
							// the source image only when the translator reports that the wrapper's
							// resolution needs resizing, otherwise the wrapper itself is passed.
							if( textureWrapper.DoNormalMapConversion )
							{
								targetImage.PrimaryImageBuffer.PixelData =computeExecutor.Execute( sourceImage, overrideFormat, toneMapData, 1.27f );
							}
							else
							{
								ImageTranslatorTexture translator = new ImageTranslatorTexture{DeviceContext = adapterContext.DeviceContext};
								if(translator.NeedsResizing( textureWrapper.Resolution ))
								{
									targetImage.PrimaryImageBuffer.PixelData =computeExecutor.Execute( sourceImage, overrideFormat, toneMapData, 1.27f );
								}
								else
								{
									targetImage.PrimaryImageBuffer.PixelData =computeExecutor.Execute( textureWrapper, overrideFormat, toneMapData, 1.27f );
								}

								computeExecutor.Dispose();
							}

							// The converted image is written to the temp name, which then becomes
							// the source and is recorded for cleanup when tracking is enabled.
							imageManager.SaveImage( targetImage, newFileName, 1f,
								new DummyProgressState(), 96, null );

							textureData.Source = new Uri( newFileName );

							temporaryTextures?.Add( textureData.Source );

							// Each new conversion gets a fresh guid, distinct from the model's,
							// and is cached with its file path for later hits.
							textureData.guid = Guid.NewGuid();
							_convertedImageEntryToGuidStringMap.Add( convertedImageEntry, new ValueTuple<Guid, string>(textureData.guid, newFileName));
						}
					}
				}

				// Reached for store items the GPU path did not handle: the original asset image is
				// written unconverted to the temp name and tracked like a converted file.
				if( shouldSaveToDisk && newFileName != null )
				{
					imageManager.SaveImage( textureWrapper.AssetImage, newFileName, 1f, new DummyProgressState(), 96, null );

					textureData.Source = new Uri( newFileName );

					temporaryTextures?.Add( textureData.Source );
				}

				return textureData;
			}

			return null;
		}

		/// <summary>
		/// Shift comes from the Z components of UvMatrix.A and UvMatrix.B, and rotation is negated,
		/// so a rotation of 30 is exported as -30.
		/// </summary>
		private static void CopyFromTextureOperationsToTextureData(TextureOperations textureOperations, TextureData textureData)
		{
			textureData.Amplification = textureOperations.Amplification;
			textureData.ColorGainRgb = ExchangeBasicTypesConverter.Convert(textureOperations.ColorGain);
			textureData.ColorOffsetRgb = ExchangeBasicTypesConverter.Convert(textureOperations.ColorOffset);
			textureData.EnableAlphaToColor = textureOperations.EnableAlphaToColor;
			textureData.EnableGreyscaleOperation = textureOperations.EnableGreyscaleOperation;
			textureData.EnableInversion = textureOperations.EnableInversion;
			textureData.EnableModulation = textureOperations.EnableTextureModulation;
			textureData.EnableTransparencyFromAlpha = textureOperations.EnableTransparencyFromAlpha;
			textureData.EnableTransparentBorder = textureOperations.EnableTransparentBorder;
			textureData.GammaCorrection = textureOperations.GammaCorrection;
			textureData.ShiftS = textureOperations.UvMatrix.A.Z;
			textureData.ShiftT = textureOperations.UvMatrix.B.Z;
			textureData.TileS = textureOperations.TileS;
			textureData.TileT = textureOperations.TileT;
			textureData.Rotation = -textureOperations.Rotation;
		}

		/// <summary>
		/// The border colour goes through Color4F into an RGBA Float4 in R, G, B, A order; the
		/// normal-map flags are copied as they are.
		/// </summary>
		private static void CopyFromTextureSettingsToTextureData(TextureSettings textureSettings, TextureData textureData)
		{
			textureData.AddressU = ConvertTextureAddressType(textureSettings.AddressU);
			textureData.AddressV = ConvertTextureAddressType(textureSettings.AddressV);
			textureData.AddressW = ConvertTextureAddressType(textureSettings.AddressW);

			ConvertTextureFilterType(textureSettings.Filter, textureData);

			textureData.MipBias = textureSettings.MipBias;

			Color4F borderColor = textureSettings.BorderColor.ToColor4F();
			textureData.BorderColorRgba = new Daldarix.Exchange.Common.Types.Float4(borderColor.R, borderColor.G,
													borderColor.B, borderColor.A);

			textureData.DoNormalMapConversion = textureSettings.DoNormalMapConversion;
			textureData.DoNormalMapHeuristicCheck = textureSettings.DoNormalMapHeuristicCheck;
		}

		/// <summary>
		/// Maps each of the five address modes one to one; any other value throws
		/// ApplicationException, so a new TextureAddress member must be added here before it can be
		/// exported.
		/// </summary>
		private static TextureData.AddressType ConvertTextureAddressType(TextureAddress addressType)
		{
			if (addressType == TextureAddress.Wrap)
			{
				return TextureData.AddressType.Wrap;
			}
			if (addressType == TextureAddress.Mirror)
			{
				return TextureData.AddressType.Mirror;
			}
			if (addressType == TextureAddress.Clamp)
			{
				return TextureData.AddressType.Clamp;
			}
			if (addressType == TextureAddress.MirrorOnce)
			{
				return TextureData.AddressType.MirrorOnce;
			}
			if (addressType == TextureAddress.Border)
			{
				return TextureData.AddressType.Border;
			}
			throw new ApplicationException("Unexpected value for TextureAddress");
		}

        /// <summary>
        /// All three filters start at Linear, so a value matched by no branch below exports Linear
        /// for min, mag and mip.
        /// </summary>
        private static void ConvertTextureFilterType(TextureFilter filterType, TextureData writeTo)
        {
            writeTo.MinFilter = TextureData.FilterType.Linear;
            writeTo.MagFilter = TextureData.FilterType.Linear;
            writeTo.MipFilter = TextureData.FilterType.Linear;

            if( filterType == TextureFilter.Anisotropic )
            {
                writeTo.MinFilter = TextureData.FilterType.Anisotropic;
                writeTo.MagFilter = TextureData.FilterType.Anisotropic;
                writeTo.MipFilter = TextureData.FilterType.Anisotropic;
            }
            else if (filterType == TextureFilter.Point)
            {
                writeTo.MinFilter = TextureData.FilterType.Point;
                writeTo.MagFilter = TextureData.FilterType.Point;
                writeTo.MipFilter = TextureData.FilterType.Point;
            }
            else if ( filterType == TextureFilter.LinearMipPoint )
            {
                writeTo.MinFilter = TextureData.FilterType.Point;
                writeTo.MagFilter = TextureData.FilterType.Point;
                writeTo.MipFilter = TextureData.FilterType.Linear;
            }
            else if (filterType == TextureFilter.PointMipLinear)
            {
                writeTo.MinFilter = TextureData.FilterType.Point;
                writeTo.MagFilter = TextureData.FilterType.Linear;
                writeTo.MipFilter = TextureData.FilterType.Linear;
            }
            else if (filterType == TextureFilter.LinearMipLinear)
            {
                writeTo.MinFilter = TextureData.FilterType.Point;
                writeTo.MagFilter = TextureData.FilterType.Linear;
                writeTo.MipFilter = TextureData.FilterType.Point;
            }
            else if (filterType == TextureFilter.AnisotropicLinear)
            {
                writeTo.MinFilter = TextureData.FilterType.Linear;
                writeTo.MagFilter = TextureData.FilterType.Linear;
                writeTo.MipFilter = TextureData.FilterType.Point;
            }
            else if (filterType == TextureFilter.AnisotropicPoint)
            {
                writeTo.MinFilter = TextureData.FilterType.Linear;
                writeTo.MagFilter = TextureData.FilterType.Point;
                writeTo.MipFilter = TextureData.FilterType.Linear;
            }
            else if (filterType == TextureFilter.PointMipPoint)
            {
                writeTo.MinFilter = TextureData.FilterType.Point;
                writeTo.MagFilter = TextureData.FilterType.Point;
                writeTo.MipFilter = TextureData.FilterType.Point;
            }
        }


		/// <summary>
		/// Exists to make these trackable in the debugger
		/// </summary>
		private class ConvertedImageEntry
		{
			public ConvertedImageEntry(Daldarix.Exchange.Imaging.Types.Image originalImage, TextureMappingImageConversion convFlags, TextureMappingImageConversionToneMappingData toneMapData )
			{
				OriginalImage = originalImage;
				Conversion = convFlags;
				ToneMapData = toneMapData;
			}

			public Daldarix.Exchange.Imaging.Types.Image OriginalImage { get; }
			public TextureMappingImageConversion Conversion { get; }
			public TextureMappingImageConversionToneMappingData ToneMapData { get; }

			/// <summary>
			/// Equal only for the same source image instance, equal flags and tone-map data that
			/// TrulyEquals accepts; a separate image with identical pixels is a different key.
			/// </summary>
			public override bool Equals( object obj )
			{
				return obj is ConvertedImageEntry entry && ( ReferenceEquals( OriginalImage, entry.OriginalImage ) && Conversion == entry.Conversion && ToneMapData.TrulyEquals( entry.ToneMapData ) );
			}

	        public override int GetHashCode()
	        {
				// Adds the parts' hash codes, with flags and tone-map data each weighted by 17;
				// keys are found again only if ToneMapData.GetHashCode agrees with TrulyEquals.
				return OriginalImage.GetHashCode() + ( Conversion.GetHashCode() * 17 ) + ( ToneMapData.GetHashCode() * 17 ); // rough way to do it since it should be rare to have multiple copies of images with different settings.
	        }
        }		
		/// <summary>
		/// Lives as long as the builder and is cleared by CleanupTempTextures when it deletes the
		/// files the cached paths point to.
		/// </summary>
		private readonly Dictionary<ConvertedImageEntry, (Guid guid, string tempFile)> _convertedImageEntryToGuidStringMap = new Dictionary<ConvertedImageEntry, (Guid, string)>(); //By mapping from from the original texture asset guid to the converted version we can create a tempfile. This reduces the number of converted textures and staggers the allocation.
    }
}
