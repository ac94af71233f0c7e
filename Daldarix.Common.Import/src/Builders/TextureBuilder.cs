/*
 * Turns scene texture descriptions into inventory texture models by copying addressing, filtering,
 * border and conversion settings into TextureSettings and pointing the model at the image through
 * a URI handle. When a bump map needs converting and its file exists locally, it is turned into a
 * normal map on the image conversion compute executor and written to a temporary file. The
 * temporary file's URI is remembered per source, so later textures using the same bump map reuse
 * the file. HDR images additionally get RGBE expansion, a red/blue swap and a changed T tiling and
 * shift on the model's TextureOperations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Attributes;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Import.Contexts;
using Daldarix.Common.Import.Utility;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Project.Nodes;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Import.Builders;

public class TextureBuilder
{
	/// <summary>
	/// Loads the bump source and saves the generated normal map during conversion.
	/// </summary>
	private readonly IImageManager imageManager;

	/// <summary>
	/// Supplies the IImageConversionComputeExecutor that runs the bump-to-normal conversion.
	/// </summary>
	private readonly IHyperImportContext context;

	private readonly ITempDirectoryManager tempDirectoryManager;

	/// <summary>
	/// Maps a bump map's source URI to the URI of its generated normal map in the temp directory;
	/// ConvertBumpToNormal adds entries and reads them back.
	/// </summary>
	public Dictionary<Uri, Uri> BumpMapsConverted { get; } = new Dictionary<Uri, Uri>();

	public Dictionary<Tuple<Uri, TextureUsage>, InventoryTextureDataModel> TextureSourceCache { get; } = new Dictionary<Tuple<Uri, TextureUsage>, InventoryTextureDataModel>();

	public TextureBuilder(IHyperImportContext context, IImageManager imageManager, ITempDirectoryManager tempDirectoryManager)
	{
		this.context = context;
		this.imageManager = imageManager;
		this.tempDirectoryManager = tempDirectoryManager;
	}

	/// <summary>
	/// Copies material-level texture operations field by field; both colour values go through
	/// InvGamma before conversion.
	/// </summary>
	public static void CopyFromTextureDataToMaterialTextureOperations(TextureData textureData, TextureOperations textureOperations)
	{
		textureOperations.Amplification = textureData.Amplification;
		textureOperations.ColorGain = ExchangeBasicTypesConverter.Convert(textureData.ColorGainRgb.InvGamma());
		textureOperations.ColorOffset = ExchangeBasicTypesConverter.Convert(textureData.ColorOffsetRgb.InvGamma());
		textureOperations.EnableAlphaToColor = textureData.EnableAlphaToColor;
		textureOperations.EnableGreyscaleOperation = textureData.EnableGreyscaleOperation;
		textureOperations.EnableInversion = textureData.EnableInversion;
		textureOperations.EnableTextureModulation = textureData.EnableModulation;
		textureOperations.EnableTransparencyFromAlpha = textureData.EnableTransparencyFromAlpha;
		textureOperations.EnableTransparentBorder = textureData.EnableTransparentBorder;
		textureOperations.GammaCorrection = textureData.GammaCorrection;
		textureOperations.ShiftS = textureData.ShiftS;
		textureOperations.ShiftT = textureData.ShiftT;
		textureOperations.TileS = textureData.TileS;
		textureOperations.TileT = textureData.TileT;
		textureOperations.Rotation = textureData.Rotation;
		// Only Ignore and Build are mapped, so any other UvTransform value leaves the target's
		// setting as it was.
		if (textureData.UvTransform == TextureData.UvTransformType.Ignore)
		{
			textureOperations.UvTransform = TextureOperations.UvTransformType.Ignore;
		}
		else if (textureData.UvTransform == TextureData.UvTransformType.Build)
		{
			textureOperations.UvTransform = TextureOperations.UvTransformType.Build;
		}
		textureOperations.Saturation = textureData.Saturation;
		textureOperations.OutputWhite = textureData.OutputWhite;
		textureOperations.OutputBlack = textureData.OutputBlack;
		textureOperations.InputBlack = textureData.InputBlack;
		textureOperations.InputGamma = textureData.InputGamma;
		textureOperations.InputWhite = textureData.InputWhite;
	}

	/// <summary>
	/// Settings are copied before the conversion check, so DoNormalMapConversion is first taken
	/// from the source and then cleared below if the conversion has already happened here.
	/// </summary>
	public InventoryTextureDataModel BuildTexture(TextureData textureData, TextureUsage textureUsage)
	{
		InventoryTextureDataModel inventoryTextureDataModel = new InventoryTextureDataModel
		{
			Name = textureData.Source.ToString(),
			TextureUsage = textureUsage,
			TextureSettings = new TextureSettings()
		};
		CopyFromTextureDataToTextureSettings(textureData, inventoryTextureDataModel.TextureSettings);
		// Conversion needs a local file; when it is missing, the plain source URI is used and the
		// settings keep the DoNormalMapConversion flag as copied.
		if (textureData.DoNormalMapConversion && File.Exists(textureData.Source.LocalPath))
		{
			inventoryTextureDataModel.AssetHandle = ConvertBumpToNormal(textureData);
			// The handle now points at an image that is already a normal map, so the flag is
			// cleared to stop it being converted again.
			inventoryTextureDataModel.TextureSettings.DoNormalMapConversion = false;
		}
		else
		{
			inventoryTextureDataModel.AssetHandle = new UriImageHandle
			{
				Uri = textureData.Source
			};
		}
		// The HDR test looks only at the file name's extension, mapped to an ImageOutputFormats
		// value through its FileExtensionAttribute.
		if (FileExtensionAttribute.GetEnumValueFromExtension<ImageOutputFormats>(Path.GetExtension(UriOperations.ExtractFilenameWithoutPath(textureData.Source))).IsHDR())
		{
			inventoryTextureDataModel.TextureOperations.EnableRGBEExpansion = true;
			inventoryTextureDataModel.TextureOperations.FlipRB = true;
			// The T tiling is set to -1 with a T shift of 1, while the S axis keeps its defaults.
			inventoryTextureDataModel.TextureOperations.TileT = -1f;
			inventoryTextureDataModel.TextureOperations.ShiftT = 1f;
		}
		return inventoryTextureDataModel;
	}

	/// <summary>
	/// Runs at most once per source URI for the lifetime of this builder; repeated calls get a new
	/// handle to the same cached file.
	/// </summary>
	private IAssetHandle ConvertBumpToNormal(TextureData textureData)
	{
		Uri uri = null;
		if (!BumpMapsConverted.ContainsKey(textureData.Source))
		{
			Exchange.Imaging.Types.Image bumpImage = imageManager.LoadImage(textureData.Source.LocalPath, new DummyProgressState());
			// The output has the bump map's width and height in a 32-bit float ARGB buffer, which
			// the compute executor fills.
			Exchange.Imaging.Types.Image normalImage = new Exchange.Imaging.Types.Image
			{
				PrimaryImageBuffer = new ImageBuffer
				{
					Width = bumpImage.Width,
					Height = bumpImage.Height,
					Format = ImageBufferFormat.ARGB32F
				}
			};
			IImageConversionComputeExecutor imageConversionComputeExecutor = context.Get<IImageConversionComputeExecutor>();
			// The executor is set up for the bump-to-normal conversion right before it runs, so
			// whatever setup it had before is replaced.
			imageConversionComputeExecutor.Setup(Daldarix.Common.Interfaces.Image.TextureImageConversion.TextureMappingImageConversion.ConvertBumpToNormal);
			imageConversionComputeExecutor.Execute(bumpImage, normalImage, shaderConstants: new Dictionary<string, object>());
			// The output keeps the source's base name and extension with "_normal" inserted, so
			// "wall.png" becomes "wall_normal.png" under a newly generated temp path.
			string path = Path.Combine(tempDirectoryManager.GenerateTempPath(), Path.GetFileNameWithoutExtension(textureData.Source.LocalPath) + "_normal" + Path.GetExtension(textureData.Source.LocalPath));
			imageManager.SaveImage(normalImage, path, 1f, new DummyProgressState());
			uri = new Uri(path);
			BumpMapsConverted.Add(textureData.Source, uri);
		}
		else
		{
			uri = BumpMapsConverted[textureData.Source];
		}
		return new UriImageHandle
		{
			Uri = uri
		};
	}

	/// <summary>
	/// Border colour components X, Y, Z and W go into the Color4 in that order, as red, green, blue
	/// and alpha.
	/// </summary>
	private static void CopyFromTextureDataToTextureSettings(TextureData textureData, TextureSettings textureSettings)
	{
		textureSettings.AddressU = ConvertTextureAddressType(textureData.AddressU);
		textureSettings.AddressV = ConvertTextureAddressType(textureData.AddressV);
		textureSettings.AddressW = ConvertTextureAddressType(textureData.AddressW);
		textureSettings.Filter = ConvertTextureFilterType(textureData.MinFilter, textureData.MagFilter, textureData.MipFilter);
		textureSettings.MipBias = textureData.MipBias;
		textureSettings.BorderColor = new Color4(textureData.BorderColorRgba.X, textureData.BorderColorRgba.Y, textureData.BorderColorRgba.Z, textureData.BorderColorRgba.W);
		textureSettings.DoNormalMapConversion = textureData.DoNormalMapConversion;
		textureSettings.DoNormalMapHeuristicCheck = textureData.DoNormalMapHeuristicCheck;
	}

	private static TextureAddress ConvertTextureAddressType(TextureData.AddressType addressType)
	{
		if (addressType == TextureData.AddressType.Wrap)
		{
			return TextureAddress.Wrap;
		}
		if (addressType == TextureData.AddressType.Mirror)
		{
			return TextureAddress.Mirror;
		}
		if (addressType == TextureData.AddressType.Clamp)
		{
			return TextureAddress.Clamp;
		}
		if (addressType == TextureData.AddressType.Border)
		{
			return TextureAddress.Border;
		}
		if (addressType == TextureData.AddressType.MirrorOnce)
		{
			return TextureAddress.MirrorOnce;
		}
		// Any address mode outside the five mapped above stops the build with an exception instead
		// of falling back to a default.
		throw new ApplicationException("Unexpected value for TextureAddress");
	}

	/// <summary>
	/// A None in any of the three slots forces point sampling for all of them. Otherwise each slot
	/// is linear only when its value is Linear, and any other value counts as point. For example,
	/// min Linear, mag Point and mip Linear give MinLinearMagPointMipLinear.
	/// </summary>
	private static TextureFilter ConvertTextureFilterType(TextureData.FilterType minFilter, TextureData.FilterType magFilter, TextureData.FilterType mipFilter)
	{
		if (minFilter == TextureData.FilterType.None || magFilter == TextureData.FilterType.None || mipFilter == TextureData.FilterType.None)
		{
			return TextureFilter.MinMagMipPoint;
		}
		if (minFilter == TextureData.FilterType.Linear)
		{
			if (magFilter == TextureData.FilterType.Linear)
			{
				if (mipFilter == TextureData.FilterType.Linear)
				{
					return TextureFilter.MinMagMipLinear;
				}
				return TextureFilter.MinMagLinearMipPoint;
			}
			if (mipFilter == TextureData.FilterType.Linear)
			{
				return TextureFilter.MinLinearMagPointMipLinear;
			}
			return TextureFilter.MinLinearMagMipPoint;
		}
		if (magFilter == TextureData.FilterType.Linear)
		{
			if (mipFilter == TextureData.FilterType.Linear)
			{
				return TextureFilter.MinPointMagMipLinear;
			}
			return TextureFilter.MinPointMagLinearMipPoint;
		}
		if (mipFilter == TextureData.FilterType.Linear)
		{
			return TextureFilter.MinMagPointMipLinear;
		}
		return TextureFilter.MinMagMipPoint;
	}
}
