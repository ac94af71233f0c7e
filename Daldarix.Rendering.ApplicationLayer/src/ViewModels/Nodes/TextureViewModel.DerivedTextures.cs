/*
 * Defines one texture view model per material map slot, each derived from TextureViewModel, plus a
 * generic variant bound to a named material parameter. The fixed-slot classes bind through their
 * MaterialDataModel setter. It stores the material model, chooses the operations property path and
 * picks the slot's texture model as DataModel. Load, Save, Remove and TextureWrapper then go
 * through the owning Material view model using the class's MaterialPropertyPath. The bump class
 * maps a three-way technique choice onto two flags, and the transparency class derives a grayscale
 * alpha preview from the base thumbnail. The generic class keeps its texture operations in the
 * material's shared TextureOperationsList, keyed by parameter name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Daldarix.Common.Asset;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics;
using Daldarix.Common.Graphics.Direct3DWrapper;
using static Daldarix.Common.Graphics.Material.GenericMdlMaterial;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Project;
using Daldarix.LocalizationResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using JetBrains.Annotations;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
  /// <summary>
  /// View model for the diffuse slot; loading or removing a diffuse texture first clears the
  /// material's LinkAlphaToDiffuse flag and then re-announces CanLinkAlphaToDiffuse.
  /// </summary>
  [Obfuscation(Exclude = true)]
  public class DiffuseTextureViewModel : TextureViewModel
  {
    /// <summary>
    /// Path the base class uses for this slot's texture operations; it is assigned to
    /// TextureOperationsPropertyPath whenever a material model is set.
    /// </summary>
    public static string DiffuseTextureOperationsPropertyPath = "DiffuseTextureOperations";
    /// <summary>
    /// Property name passed to SaveTexture, GetTextureWrapper and changer.ChangeProperty; it names
    /// the same slot that the setter reads as MaterialDataModel.DiffuseMap.
    /// </summary>
    public static string MaterialPropertyPath = "DiffuseMap";

    /// <summary>
    /// Forwards every dependency unchanged; the base constructor takes animationAssetAccessor
    /// before positionChanger, the reverse of this parameter list, so keep the order when editing.
    /// </summary>
    public DiffuseTextureViewModel(
      [NotNull] IUiChanger changer,
      [NotNull] IProjectPackageDataStoreProvider projectDataStoreProvider,
      [NotNull] ICurrentViewportContextProvider currentViewportContextProvider,
      [NotNull] IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
      [NotNull] IUserSettings userSettings,
      [NotNull] IUiPositionChanger positionChanger,
      [NotNull] IAnimationAssetAccessor animationAssetAccessor,
      [NotNull] IDeveloperSettings developerSettings,
      [NotNull] IFileDialogManager fileDialogManager,
      [NotNull] IComposerProductSettings productSettings)
      : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, animationAssetAccessor, positionChanger, developerSettings, fileDialogManager, productSettings)
    {
    }

    /// <summary>
    /// Only the setter is overridden, so reads still go to the base property.
    /// </summary>
    public override IInventoryMaterialDataModel MaterialDataModel
    {
      set
      {
        // The base assignment must come first: the DataModel line below reads the slot back
        // through the MaterialDataModel getter.
        base.MaterialDataModel = value;
        TextureOperationsPropertyPath = DiffuseTextureOperationsPropertyPath;
        DataModel = MaterialDataModel.DiffuseMap;
      }
    }

    public override void Load(string file)
    {
      // The flag is only written when it is set, and it is cleared before the new color texture is
      // loaded.
      if (Material.LinkAlphaToDiffuse)
      {
        Material.LinkAlphaToDiffuse = false;
      }

      Material.LoadColorTexture(file);
      // Notifies bindings that the result of CanLinkAlphaToDiffuse may differ now that the diffuse
      // texture has changed.
      Material.RaisePropertyChanged("CanLinkAlphaToDiffuse");
    }

    public override void Save(string file)
    {
      Material.SaveTexture(file, MaterialPropertyPath);
    }

    public override void Remove()
    {
      // Unlinks alpha from diffuse before the diffuse slot is emptied, in the same order as Load.
      if (Material.LinkAlphaToDiffuse)
      {
        Material.LinkAlphaToDiffuse = false;
      }

      VerifyAccessWithNullCheck();

      // Clears the slot by setting the material's DiffuseMap property to null through the changer,
      // not by editing the data model directly.
      changer.ChangeProperty<IInventoryTextureDataModel>(MaterialDataModel, MaterialPropertyPath, null);
      Material.RaisePropertyChanged("CanLinkAlphaToDiffuse");
    }

    public override bool CanUseBrightness => true;

    /// <summary>
    /// Looked up by property name on each read, so it follows whatever texture currently occupies
    /// the slot.
    /// </summary>
    public override ITextureWrapper TextureWrapper => Material.GetTextureWrapper(MaterialPropertyPath);
  }

  /// <summary>
  ///   ViewModel class for a specular texture map.
  /// </summary>
  [Obfuscation(Exclude = true)]
  public class SpecularTextureViewModel : TextureViewModel
  {
    /// <summary>
    /// Operations path handed to the base class when a material model is assigned.
    /// </summary>
    public static string SpecularTextureOperationsPropertyPath = "SpecularTextureOperations";
    /// <summary>
    /// Slot property name shared by Save, Remove and TextureWrapper.
    /// </summary>
    public static string MaterialPropertyPath = "SpecularMap";

    public SpecularTextureViewModel(
      [NotNull] IUiChanger changer,
      [NotNull] IProjectPackageDataStoreProvider projectDataStoreProvider,
      [NotNull] ICurrentViewportContextProvider currentViewportContextProvider,
      [NotNull] IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
      [NotNull] IUserSettings userSettings,
      [NotNull] IUiPositionChanger positionChanger,
      [NotNull] IAnimationAssetAccessor animationAssetAccessor,
      [NotNull] IDeveloperSettings developerSettings,
      [NotNull] IFileDialogManager fileDialogManager,
      [NotNull] IComposerProductSettings productSettings)
      : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, animationAssetAccessor, positionChanger, developerSettings, fileDialogManager, productSettings)
    {
    }

    public override IInventoryMaterialDataModel MaterialDataModel
    {
      // Stores the material model, then selects the specular operations path and the SpecularMap
      // texture model, in that order.
      set
      {
        base.MaterialDataModel = value;
        TextureOperationsPropertyPath = SpecularTextureOperationsPropertyPath;
        DataModel = MaterialDataModel.SpecularMap;
      }
    }

    public override void Save(string file)
    {
      Material.SaveTexture(file, MaterialPropertyPath);
    }

    public override void Load(string file)
    {
      Material.LoadSpecularTexture(file);
    }

    public override void Remove()
    {
      // Access is checked before the slot is set to null through the changer.
      VerifyAccessWithNullCheck();

      changer.ChangeProperty<IInventoryTextureDataModel>(MaterialDataModel, MaterialPropertyPath, null);
    }

    public override bool CanUseBrightness => true;

    public override ITextureWrapper TextureWrapper => Material.GetTextureWrapper(MaterialPropertyPath);
  }

  /// <summary>
  ///   ViewModel class for a metallic map.
  /// </summary>
  [Obfuscation(Exclude = true)]
  public class MetallicTextureViewModel : TextureViewModel
  {
    /// <summary>
    /// Operations path handed to the base class when a material model is assigned.
    /// </summary>
    public static string MetallicTextureOperationsPropertyPath = "MetallicTextureOperations";
    /// <summary>
    /// Slot property name shared by Save, Remove and TextureWrapper.
    /// </summary>
    public static string MaterialPropertyPath = "MetallicMap";

    public MetallicTextureViewModel(
      [NotNull] IUiChanger changer,
      [NotNull] IProjectPackageDataStoreProvider projectDataStoreProvider,
      [NotNull] ICurrentViewportContextProvider currentViewportContextProvider,
      [NotNull] IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
      [NotNull] IUserSettings userSettings,
      [NotNull] IUiPositionChanger positionChanger,
      [NotNull] IAnimationAssetAccessor animationAssetAccessor,
      [NotNull] IDeveloperSettings developerSettings,
      [NotNull] IFileDialogManager fileDialogManager,
      [NotNull] IComposerProductSettings productSettings)
      : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, animationAssetAccessor, positionChanger, developerSettings, fileDialogManager, productSettings)
    {
    }

    public override IInventoryMaterialDataModel MaterialDataModel
    {
      // Stores the material model first so the MetallicMap read below sees the new value.
      set
      {
        base.MaterialDataModel = value;
        TextureOperationsPropertyPath = MetallicTextureOperationsPropertyPath;
        DataModel = MaterialDataModel.MetallicMap;
      }
    }

    public override void Save(string file)
    {
      Material.SaveTexture(file, MaterialPropertyPath);
    }

    public override void Load(string file)
    {
      Material.LoadMetallicTexture(file);
    }

    public override void Remove()
    {
      // Access is checked before the slot is set to null through the changer.
      VerifyAccessWithNullCheck();

      changer.ChangeProperty<IInventoryTextureDataModel>(MaterialDataModel, MaterialPropertyPath, null);
    }

    public override bool CanUseBrightness => true;

    public override ITextureWrapper TextureWrapper => Material.GetTextureWrapper(MaterialPropertyPath);
  }

  /// <summary>
  ///   ViewModel class for a roughness map.
  /// </summary>
  [Obfuscation(Exclude = true)]
  public class RoughnessTextureViewModel : TextureViewModel
  {
    /// <summary>
    /// Operations path handed to the base class when a material model is assigned.
    /// </summary>
    public static string RoughnessTextureOperationsPropertyPath = "RoughnessTextureOperations";
    /// <summary>
    /// Slot property name shared by Save, Remove and TextureWrapper.
    /// </summary>
    public static string MaterialPropertyPath = "RoughnessMap";

    public RoughnessTextureViewModel(
      [NotNull] IUiChanger changer,
      [NotNull] IProjectPackageDataStoreProvider projectDataStoreProvider,
      [NotNull] ICurrentViewportContextProvider currentViewportContextProvider,
      [NotNull] IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
      [NotNull] IUserSettings userSettings,
      [NotNull] IUiPositionChanger positionChanger,
      [NotNull] IAnimationAssetAccessor animationAssetAccessor,
      [NotNull] IDeveloperSettings developerSettings,
      [NotNull] IFileDialogManager fileDialogManager,
      [NotNull] IComposerProductSettings productSettings)
      : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, animationAssetAccessor, positionChanger, developerSettings, fileDialogManager, productSettings)
    {
    }

    public override IInventoryMaterialDataModel MaterialDataModel
    {
      // Stores the material model first so the RoughnessMap read below sees the new value.
      set
      {
        base.MaterialDataModel = value;
        TextureOperationsPropertyPath = RoughnessTextureOperationsPropertyPath;
        DataModel = MaterialDataModel.RoughnessMap;
      }
    }

    public override void Save(string file)
    {
      Material.SaveTexture(file, MaterialPropertyPath);
    }

    public override void Load(string file)
    {
      Material.LoadRoughnessTexture(file);
    }

    public override void Remove()
    {
      // Access is checked before the slot is set to null through the changer.
      VerifyAccessWithNullCheck();

      changer.ChangeProperty<IInventoryTextureDataModel>(MaterialDataModel, MaterialPropertyPath, null);
    }

    public override bool CanUseBrightness => true;

    public override ITextureWrapper TextureWrapper => Material.GetTextureWrapper(MaterialPropertyPath);
  }

  /// <summary>
  ///   ViewModel class for a bump texture map.
  /// </summary>
  [Obfuscation(Exclude = true)]
  public class BumpTextureViewModel : TextureViewModel
  {
    /// <summary>
    /// Operations path handed to the base class when a material model is assigned.
    /// </summary>
    public static string BumpTextureOperationsPropertyPath = "BumpTextureOperations";
    /// <summary>
    /// Slot property name shared by Save, Remove and TextureWrapper.
    /// </summary>
    public static string MaterialPropertyPath = "BumpMap";
    /// <summary>
    /// Choices offered for BumpTecSelection; the one static list instance is returned by
    /// BumpTecTypes on every view model.
    /// </summary>
    private static readonly List<BumpTechnique> _bumpTecTypes = new List<BumpTechnique>
    {
      BumpTechnique.Bump,
      BumpTechnique.Normal,
      BumpTechnique.Displacement
    };

    public BumpTextureViewModel(
      [NotNull] IUiChanger changer,
      [NotNull] IProjectPackageDataStoreProvider projectDataStoreProvider,
      [NotNull] ICurrentViewportContextProvider currentViewportContextProvider,
      [NotNull] IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
      [NotNull] IUserSettings userSettings,
      [NotNull] IUiPositionChanger positionChanger,
      [NotNull] IAnimationAssetAccessor animationAssetAccessor,
      [NotNull] IDeveloperSettings developerSettings,
      [NotNull] IFileDialogManager fileDialogManager,
      [NotNull] IComposerProductSettings productSettings)
      : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, animationAssetAccessor, positionChanger, developerSettings, fileDialogManager, productSettings)
    {
    }

    public override IInventoryMaterialDataModel MaterialDataModel
    {
      // Stores the material model first so the BumpMap read below sees the new value.
      set
      {
        base.MaterialDataModel = value;
        TextureOperationsPropertyPath = BumpTextureOperationsPropertyPath;
        DataModel = MaterialDataModel.BumpMap;
      }
    }

    /// <summary>
    /// Presents the two stored flags as one of three techniques; the getter can also change the
    /// data model, as noted below.
    /// </summary>
    public BumpTechnique BumpTecSelection
    {
      get
      {
        // While the heuristic check is enabled, every read re-runs the normal-map analysis on the
        // current asset image and overwrites DoNormalMapConversion.
        if (DataModel.TextureSettings.DoNormalMapHeuristicCheck)
        {
          DataModel.TextureSettings.DoNormalMapConversion = NormalMapHeuristicAnalyzer.DoesRequireNormalConversion(TextureWrapper.AssetImage);
        }

        // Displacement takes precedence over the other two.
        if (BumpAsDisplacement)
        {
          return BumpTechnique.Displacement;
        }

        // For example, BumpAsDisplacement false and DoNormalMapConversion true returns Bump; with
        // DoNormalMapConversion false it returns Normal.
        if (!DataModel.TextureSettings.DoNormalMapConversion)
        {
          return BumpTechnique.Normal;
        }

        return BumpTechnique.Bump;
      }
      set
      {
        // Bump sets TreatAsNormalMap to true, while Normal sets it to false; values other than the
        // three cases change nothing but still raise the notification.
        switch (value)
        {
          case BumpTechnique.Bump:
            BumpAsDisplacement = false;
            TreatAsNormalMap = true;
            break;

          case BumpTechnique.Normal:
            BumpAsDisplacement = false;
            TreatAsNormalMap = false;
            break;

          case BumpTechnique.Displacement:
            // Displacement leaves TreatAsNormalMap as it was, so switching back later depends on
            // its earlier value.
            BumpAsDisplacement = true;
            break;
        }

        // Raised for every assignment, including one that changes no flag.
        RaiseThisPropertyChanged(nameof(BumpTecSelection));
      }
    }

    public List<BumpTechnique> BumpTecTypes => _bumpTecTypes;

    /// <summary>
    /// Reported as true so base or view logic can tell this slot apart from the others.
    /// </summary>
    public override bool IsBumpTexture => true;

    /// <summary>
    /// This slot and the transparency, anisotropic and generic ones report false here.
    /// </summary>
    public override bool CanModulateTexture => false;

    public override void Save(string file)
    {
      Material.SaveTexture(file, MaterialPropertyPath);
    }

    public override void Load(string file)
    {
      Material.LoadBumpTexture(file);
    }

    public override void Remove()
    {
      VerifyAccessWithNullCheck();

      changer.ChangeProperty<IInventoryTextureDataModel>(MaterialDataModel, MaterialPropertyPath, null);
    }

    public override ITextureWrapper TextureWrapper => Material.GetTextureWrapper(MaterialPropertyPath);
  }

  /// <summary>
  ///   ViewModel class for a transparency texture map.
  /// </summary>
  [Obfuscation(Exclude = true)]
  public class TransparencyTextureViewModel : TextureViewModel
  {
    /// <summary>
    /// Operations path handed to the base class when a material model is assigned.
    /// </summary>
    public static string TransparencyTextureOperationsPropertyPath = "TransparencyTextureOperations";
    /// <summary>
    /// Slot property name shared by Save, Remove and TextureWrapper.
    /// </summary>
    public static string MaterialPropertyPath = "TransparencyMap";

    /// <summary>
    /// Cached grayscale preview built from alphaThumnailSource; null until built or when the source
    /// cannot be converted.
    /// </summary>
    private ImageSource alphaThumnail;
    /// <summary>
    /// Base thumbnail the cache was built from, compared by reference to detect a change.
    /// </summary>
    private ImageSource alphaThumnailSource;
    /// <summary>
    /// Luminance mode the cache was built with; a change in UseLuminanceAsAlpha invalidates the
    /// cache.
    /// </summary>
    private bool alphaThumnailUseLuminance;

    public TransparencyTextureViewModel(
      [NotNull] IUiChanger changer,
      [NotNull] IProjectPackageDataStoreProvider projectDataStoreProvider,
      [NotNull] ICurrentViewportContextProvider currentViewportContextProvider,
      [NotNull] IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
      [NotNull] IUserSettings userSettings,
      [NotNull] IUiPositionChanger positionChanger,
      [NotNull] IAnimationAssetAccessor animationAssetAccessor,
      [NotNull] IDeveloperSettings developerSettings,
      [NotNull] IFileDialogManager fileDialogManager,
      [NotNull] IComposerProductSettings productSettings)
      : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, animationAssetAccessor, positionChanger, developerSettings, fileDialogManager, productSettings)
    {
    }

    public override IInventoryMaterialDataModel MaterialDataModel
    {
      // Stores the material model first so the TransparencyMap read below sees the new value.
      set
      {
        base.MaterialDataModel = value;
        TextureOperationsPropertyPath = TransparencyTextureOperationsPropertyPath;
        DataModel = MaterialDataModel.TransparencyMap;
      }
    }

    public override void Save(string file)
    {
      Material.SaveTexture(file, MaterialPropertyPath);
    }

    public override void Load(string file)
    {
      Material.LoadTransparencyTexture(file);
    }

    public override bool CanModulateTexture => false;

    /// <summary>
    /// Lets the base class offer the luminance-as-alpha option for this slot.
    /// </summary>
    public override bool CanUseLuminanceAsAlpha => true;

    public override void Remove()
    {
      // Access is checked before the slot is set to null through the changer.
      VerifyAccessWithNullCheck();

      changer.ChangeProperty<IInventoryTextureDataModel>(MaterialDataModel, MaterialPropertyPath, null);
    }

    /// <summary>
    /// Shows the map's alpha, or its luminance, as a grayscale image in place of the color
    /// thumbnail.
    /// </summary>
    public override ImageSource Thumbnail
    {
      get
      {
        ImageSource source = base.Thumbnail;

        // A new base thumbnail object or a toggled UseLuminanceAsAlpha drops the cached preview so
        // it is rebuilt below.
        if (source != alphaThumnailSource || alphaThumnailUseLuminance != UseLuminanceAsAlpha)
        {
          alphaThumnailSource = source;
          alphaThumnailUseLuminance = UseLuminanceAsAlpha;
          alphaThumnail = null;
        }

        // A null base thumbnail skips conversion and leads to a null result.
        if (alphaThumnail == null && alphaThumnailSource != null)
        {
          // Only Bgra32 bitmaps are converted; any other source leaves the cache null and is
          // returned unchanged, and the conversion is attempted again on each read.
          if (alphaThumnailSource is BitmapSource thumbnailBitmap &&
              thumbnailBitmap.Format == PixelFormats.Bgra32)
          {
            // Holds bytes per pixel rather than a row stride: (32 + 7) / 8 = 4 for Bgra32.
            int stride = (thumbnailBitmap.Format.BitsPerPixel + 7) / 8;
            var pixels = new byte[stride * thumbnailBitmap.PixelWidth * thumbnailBitmap.PixelHeight];

            // The row stride given to CopyPixels is 4 * width, matching the buffer of 4 * width *
            // height bytes.
            thumbnailBitmap.CopyPixels(pixels, stride * thumbnailBitmap.PixelWidth, 0);

            var alpha = new byte[thumbnailBitmap.PixelWidth * thumbnailBitmap.PixelHeight];

            for (int i = 0; i < thumbnailBitmap.PixelWidth * thumbnailBitmap.PixelHeight; i++)
            {
              if (UseLuminanceAsAlpha)
              {
                // Unweighted mean of the blue, green and red bytes; for example 30, 60 and 90 give
                // 60. The sum is at most 765, so it fits in int before dividing.
                alpha[i] = (byte) ((pixels[i * stride] + pixels[i * stride + 1] + pixels[i * stride + 2]) / 3);
              }
              else
              {
                // Byte 3 of each Bgra32 pixel is its alpha.
                alpha[i] = pixels[i * stride + 3];
              }
            }

            // Gray8 stores one byte per pixel, so the row stride is just the pixel width; the
            // source DPI is kept.
            alphaThumnail = BitmapSource.Create(thumbnailBitmap.PixelWidth, thumbnailBitmap.PixelHeight,
              thumbnailBitmap.DpiX, thumbnailBitmap.DpiY, PixelFormats.Gray8, null, alpha, thumbnailBitmap.PixelWidth);
          }
        }

        // Falls back to the unconverted source when no grayscale preview could be made.
        return alphaThumnail ?? alphaThumnailSource;
      }
    }

    public override ITextureWrapper TextureWrapper => Material.GetTextureWrapper(MaterialPropertyPath);
  }

  /// <summary>
  ///   ViewModel class for an anisotropic texture map.
  /// </summary>
  [Obfuscation(Exclude = true)]
  public class AnisotropicTextureViewModel : TextureViewModel
  {
    /// <summary>
    /// Operations path handed to the base class when a material model is assigned.
    /// </summary>
    public static string AnisotropicTextureOperationsPropertyPath = "AnisotropicTextureOperations";
    /// <summary>
    /// Slot property name shared by Save, Remove and TextureWrapper.
    /// </summary>
    public static string MaterialPropertyPath = "AnisotropicMap";

    public AnisotropicTextureViewModel(
      [NotNull] IUiChanger changer,
      [NotNull] IProjectPackageDataStoreProvider projectDataStoreProvider,
      [NotNull] ICurrentViewportContextProvider currentViewportContextProvider,
      [NotNull] IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
      [NotNull] IUserSettings userSettings,
      [NotNull] IUiPositionChanger positionChanger,
      [NotNull] IAnimationAssetAccessor animationAssetAccessor,
      [NotNull] IDeveloperSettings developerSettings,
      [NotNull] IFileDialogManager fileDialogManager,
      [NotNull] IComposerProductSettings productSettings)
      : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, animationAssetAccessor, positionChanger, developerSettings, fileDialogManager, productSettings)
    {
    }

    public override IInventoryMaterialDataModel MaterialDataModel
    {
      // Stores the material model first so the AnisotropicMap read below sees the new value.
      set
      {
        base.MaterialDataModel = value;
        TextureOperationsPropertyPath = AnisotropicTextureOperationsPropertyPath;
        DataModel = MaterialDataModel.AnisotropicMap;
      }
    }

    public override bool CanModulateTexture => false;

    public override void Save(string file)
    {
      Material.SaveTexture(file, MaterialPropertyPath);
    }

    public override void Load(string file)
    {
      Material.LoadAnisotropicTexture(file);
    }

    public override void Remove()
    {
      // Access is checked before the slot is set to null through the changer.
      VerifyAccessWithNullCheck();

      changer.ChangeProperty<IInventoryTextureDataModel>(MaterialDataModel, MaterialPropertyPath, null);
    }

    public override ITextureWrapper TextureWrapper => Material.GetTextureWrapper(MaterialPropertyPath);
  }

  /// <summary>
  /// Texture view model tied to a named material parameter rather than a fixed slot. Its operations
  /// live in the material's TextureOperationsList and are found by
  /// MappedParameterItem.ParameterName, and removal, saving and tiling sync are handed to the
  /// generic material view model.
  /// </summary>
  [Obfuscation(Exclude = true)]
  public class GenericTextureViewModel : TextureViewModel
  {
    /// <summary>
    /// Created on the first read of SyncTextureTilingCommand and reused afterwards.
    /// </summary>
    private RelayCommand syncTextureTilingCommand;

    public GenericTextureViewModel(
      [NotNull] IUiChanger changer,
      [NotNull] IProjectPackageDataStoreProvider projectDataStoreProvider,
      [NotNull] ICurrentViewportContextProvider currentViewportContextProvider,
      [NotNull] IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
      [NotNull] IUserSettings userSettings,
      [NotNull] IAnimationAssetAccessor animationAssetAccessor,
      [NotNull] IUiPositionChanger positionChanger,
      [NotNull] IDeveloperSettings developerSettings,
      [NotNull] IFileDialogManager fileDialogManager,
      [NotNull] IComposerProductSettings productSettings,
      MaterialParameterItem mappedParameterItem)
      : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, animationAssetAccessor, positionChanger, developerSettings, fileDialogManager, productSettings)
    {
      // Every lookup in the material's operations list uses this item's ParameterName, so it must
      // be set before operations are read or written.
      MappedParameterItem = mappedParameterItem;
    }

    public override bool CanUseBrightness => true;

    /// <summary>
    /// Set separately from construction; Remove, Save and the tiling command do nothing while it is
    /// null.
    /// </summary>
    public GenericMaterialViewModel Material { get; set; }
    /// <summary>
    /// Exposes the generic material through the BaseMaterialViewModel accessor.
    /// </summary>
    public override BaseMaterialViewModel GetBaseMaterialViewModel()
    {
      return Material;
    }

    /// <summary>
    /// The command does nothing when no material is attached.
    /// </summary>
    public ICommand SyncTextureTilingCommand =>
      syncTextureTilingCommand ?? (syncTextureTilingCommand = new RelayCommand(param => { Material?.SyncTextureTiling(this); }
      ));

    public bool IsGenericTexture => true;

    public override bool CanModulateTexture => false;

    public MaterialParameterItem MappedParameterItem { get; set; }

    /// <summary>
    /// Returns the first list entry whose ParameterName matches the mapped parameter, or null if
    /// none matches.
    /// </summary>
    protected override TextureOperations GetTextureOperations()
    {
      return materialDataModel.TextureOperationsList.FirstOrDefault(x => x.ParameterName == MappedParameterItem.ParameterName);
    }

    /// <summary>
    /// Replaces every entry for the same parameter with the given one, so at most one entry per
    /// name remains. It then sets the operations on the texture data model and pushes the list
    /// through the changer.
    /// </summary>
    protected override void SetTextureOperations(TextureOperations textureOperations)
    {
      var textureOperationsList = materialDataModel.TextureOperationsList;
      // The list is edited in place, and this same instance is then handed to
      // changer.ChangeProperty.
      textureOperationsList.RemoveAll(x => x.ParameterName == textureOperations.ParameterName);
      textureOperationsList.Add(textureOperations);

      ((InventoryTextureDataModel) DataModel).TextureOperations = textureOperations;

      changer.ChangeProperty(materialDataModel, nameof(MaterialDataModel.TextureOperationsList),
        textureOperationsList);
    }

    /// <summary>
    /// Updates one operations property by cloning, setting the value on the clone and committing
    /// it, so the stored operations object is never mutated directly.
    /// </summary>
    protected override void SetTextureProperty(string propertyName, object value)
    {
      VerifyAccessWithNullCheck();

      var textureOperations = GetTextureOperations();
      // Nothing happens when the list has no entry for this parameter.
      if (textureOperations == null)
      {
        return;
      }

      var clonedOperations = (TextureOperations) textureOperations.Clone();
      PropertyHelpers.SetValue(clonedOperations, propertyName, value);
      SetTextureOperations(clonedOperations);
    }

    /// <summary>
    /// Same clone-and-commit path as SetTextureProperty, with two extra checks that skip commits
    /// which would not change anything.
    /// </summary>
    protected override void SetTextureFloatProperty(string propertyName, float value)
    {

      VerifyAccessWithNullCheck();

      // A value within epsilon of the current one is ignored; for example, if the value is already
      // 0.5, setting 0.5 again returns here.
      if (MathHelpers.IsWithinEpsilon(GetTextureProperty<float>(propertyName), value))
      {
        return;
      }

      var textureOperations = GetTextureOperations();
      if (textureOperations == null)
      {
        return;
      }

      var clonedOperations = (TextureOperations) textureOperations.Clone();
      PropertyHelpers.SetValue(clonedOperations, propertyName, value);
      // Commits only when the clone differs from the stored operations by Equals.
      if (!clonedOperations.Equals(textureOperations))
      {
        SetTextureOperations(clonedOperations);
      }
    }

    /// <summary>
    /// Removal is keyed by parameter name and delegated to the material; nothing happens without
    /// one.
    /// </summary>
    public override void Remove()
    {
      Material?.RemoveGenTexture(MappedParameterItem.ParameterName);
    }

    public override void Save(string file)
    {
      // The whole view model is passed so the material can resolve which parameter's texture to
      // write.
      Material?.SaveGenTexture(file, this);
    }

    public void JumpToTexMapping()
    {
      VerifyAccessWithNullCheck();

      // Switches the material editor to its texture mapping tab.
      Material.CurrentMaterialTabTabItem = MaterialTabTabItem.TextureMapping;
    }

    /// <summary>
    /// Looked up by the texture data model itself rather than by a property name, since there is no
    /// fixed slot.
    /// </summary>
    public override ITextureWrapper TextureWrapper => Material.GetTextureWrapper(DataModel);
  }
}
