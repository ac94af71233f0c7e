/*
 * Keeps a name-keyed queue of inventory materials whose material is a GenericMdlMaterial. On a
 * timer, it distills each queued material through a renderer transaction into PBR values and baked
 * textures, then writes them back onto the material. Initialize fills the queue from the project
 * inventory, subscribes two change handlers that re-queue materials, builds the transactor and can
 * start the timer; Shutdown undoes that. The timer callback and DistillSync share LockObject
 * through TryEnter, so a call that finds the lock held skips its work instead of waiting. Each
 * distillation creates a temporary raytracer material, runs the distiller, destroys the material,
 * then UpdateMaterial copies values, converts texture data to ARGB8 TextureWrappers and sends them
 * through the animation changer.
 */
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Graphics;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Texture;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Raytrace.Stellar.Adapter.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
	public static class DistillationManager
    {
		/// <summary>
		/// Taken with Monitor.TryEnter by both distill entry points, so at most one distillation
		/// runs at a time and a second caller returns at once.
		/// </summary>
		private static readonly object LockObject = new object();
		private static readonly ILog Log = LogManager.GetLogger();

		/// <summary>
		/// The timer first fires 1000 ms after start and then every 3000 ms; UnPause restores the
		/// same schedule.
		/// </summary>
		private const int TIMER_CALLBACK_DUE_TIME = 1000;
		private const int TIMER_CALLBACK_PERIOD = 3000;

		// the Queue is hard coded to use the Material Name since the transactor represents each material name only once
		public static ConcurrentDictionary<string, IInventoryMaterialDataModel> MatsDistillQueue { get; set; } = new ConcurrentDictionary<string, IInventoryMaterialDataModel>();

		private static IRendererApiManager _rendererApiManager;
		private static IUserSettings _userSettings;
		private static IAnimationChanger _animationChanger;
		private static IAnimationDataProvider _animationDataProvider;

		/// <summary>
		/// Created in Initialize; when ForceStellar is set, LoadDistillationTexture reads its
		/// texture conventions from StellarVizApi instead of the active renderer.
		/// </summary>
		private static DocumentTransactor _transactor;

		private static IContext _context;

		private static IDocumentMapper _documentMapper;
		private static IAnimationChanges _animationChanges;
		private static IMainWindowViewModel _mainWindowViewModel;

		private static  Timer _timer;

        /// <summary>
        /// Must run before any other member, since every handler and distill path uses the fields
        /// set here; _timer exists only when startTimer is true.
        /// </summary>
        public static void Initialize(IRendererApiManager rendererApiManager, IUserSettings userSettings, IAnimationChanger uiChanger, IMainWindowViewModel mainWindowViewModel, IContext context, bool startTimer = true)
        {
            _context                 = context;
            _rendererApiManager      = rendererApiManager;
            _userSettings            = userSettings;
            _animationChanger        = uiChanger;
            _mainWindowViewModel	 = mainWindowViewModel;
            _documentMapper          =  context?.Get<IDocumentMapper>();
			_animationDataProvider   =  context?.Get<IAnimationDataProvider>();
            _animationChanges        =  context?.Get<IAnimationChanges>();
			// Shutdown removes exactly these two handlers.
			_animationChanges.ReferenceAdded += ConsiderMaterialForDistillWhenAdded;
			_animationChanges.PropertyChanged += ConsiderMaterialForDistill;

			//  queue the materials
			foreach (var inventoryMaterialDataModel in
				context?.Get<IUndoRedoDataProvider>().Project.Inventory.Materials)
			{
				// The initial seeding queues every GenericMdlMaterial regardless of the user
				// settings the event handlers check.
				if (inventoryMaterialDataModel.Material is GenericMdlMaterial)
				{
					// Keyed by Name, so a later model with the same name replaces an earlier
					// queued one.
					MatsDistillQueue[inventoryMaterialDataModel.Name] = inventoryMaterialDataModel;
				}
			}

			// ForceStellar is true when the active renderer reports no distillation support.
			_transactor = new DocumentTransactor(rendererApiManager) { ForceStellar = !_rendererApiManager.RendererApi.Details.SupportsDistillation } ;

            if (startTimer)
			{
				// System.Threading.Timer invokes the callback on a thread-pool thread, not the UI
				// thread.
				_timer = new Timer((DistillTimerCallback), null, TIMER_CALLBACK_DUE_TIME, TIMER_CALLBACK_PERIOD);
			}

			Initialized = true;
		}

		private static void ConsiderMaterialForDistillWhenAdded(object sender, ReferenceAddedEventArgs e)
		{
			if (e.Referent is IInventoryMaterialDataModel dataModel && dataModel.Material is GenericMdlMaterial)//  this is the only way to tell if it's a Distillation material
			{
				// Events queue a material only in Disk display mode with live thumbnail updates
				// off.
				if (_userSettings.EnableLiveThumbnailUpdate || _userSettings.DisplayMethod != DisplayMethodEnum.Disk)
				{
					return;
				}

				MatsDistillQueue[dataModel.Name] = dataModel;
			}
		}

		/// <summary>
		/// Same filter as the reference-added handler, plus the DistTextures check: UpdateMaterial
		/// sets DistTextures, which raises this event, so without the check each distillation would
		/// queue the material again.
		/// </summary>
		private static void ConsiderMaterialForDistill(object sender, DataModelPropertyChangedEventArgs e)
		{
			if (e.DataModel is IInventoryMaterialDataModel dataModel && dataModel.Material is GenericMdlMaterial)//  this is the only way to tell if it's a Distillation material
			{
				// prevent infinite loop of updating distill textures and calling distill
				if (e.PropertyName.Equals("DistTextures"))
				{
					return;
				}

				if (_userSettings.EnableLiveThumbnailUpdate || _userSettings.DisplayMethod != DisplayMethodEnum.Disk)
				{
					return;
				}

				MatsDistillQueue[dataModel.Name] = dataModel;
			}
		}

		public static void Pause()
		{
			// Change(-1, -1) stops further callbacks without disposing the timer; a callback
			// already running continues to its end.
			_timer.Change(-1, -1);
		}

		public static void UnPause()
		{
			_timer.Change(TIMER_CALLBACK_DUE_TIME, TIMER_CALLBACK_PERIOD);
		}

		public static bool Initialized { get; private set; }

		public static void Shutdown()
		{
			Pause(); // We might be waiting on the lock...
			_timer.Dispose();
			_timer = null;
			MatsDistillQueue.Clear();
			_animationChanges.ReferenceAdded -= ConsiderMaterialForDistillWhenAdded;
			_animationChanges.PropertyChanged -= ConsiderMaterialForDistill;
			Initialized = false;
		}

		/// <summary>
		/// Distills one material immediately on the calling thread at a fixed 512 by 512 texture
		/// size. If the timer callback holds the lock, it returns without distilling or queueing
		/// anything. Exceptions are logged, not rethrown.
		/// </summary>
		public static void DistillSync(IInventoryMaterialDataModel dataModel)
		{
			if (Monitor.TryEnter(LockObject))
			{
				try
				{
					MDLDistillerData mdlDistillerData = new MDLDistillerData();

					using (ITransactionApi transaction = _transactor.PushTransaction())
					{
						MaterialMapUpdater updater = CreateMaterialInRaytracer(dataModel, transaction);
						transaction.ProcessMDLDistiller(updater.MaterialName, 512, 512, ref mdlDistillerData);
						updater.Destroy(transaction);
					}

					// Runs after the transaction is disposed, so the temporary raytracer material
					// is already destroyed when the results are applied.
					UpdateMaterial(dataModel, mdlDistillerData, true);
				}
				catch (Exception ex)
				{
					Log.Error(ex.Message);
				}
				finally
				{
					Monitor.Exit(LockObject);
				}
			}
		}

        /// <summary>
        /// Returns early, leaving the queue as it is, when the queue is empty, no viewport exists
        /// yet, or the rendered perspective viewport uses a renderer that supports both MDL and AxF
        /// materials. Queued materials then wait for a later tick.
        /// </summary>
        public static void DistillTimerCallback(object state)
		{
			if (Monitor.TryEnter(LockObject))
			{
				try
				{
					// spend some time polling until ready to distill
					if (MatsDistillQueue.Count == 0)
						return;

					if (_mainWindowViewModel?.CurrentViewport == null)
                    {
                        return;
                    }

                    //  disable distillation in rendered viewport mode or else we can't switch materials using generic materials but different schema properties (e.g. two generic materials with different diffuse/diffTexture values, or any other combination of texture & color value on & off)
                    if (_userSettings.DisplayMethod != DisplayMethodEnum.Disk &&
                        _mainWindowViewModel.CurrentViewport.ViewportViewType ==
                        ViewportViewType.FixedBoundsPerspective && _rendererApiManager
                            ?.RendererApi
                            ?.Details
                            ?.MaterialsSupportMDL ==
                        true && _rendererApiManager
                            ?.RendererApi
                            ?.Details
                            ?.MaterialsSupportAxF ==
                        true)
                    {
                        return;
                    }

                    // Runs the rest of the distillation loop at the lowest thread priority.
                    Thread.CurrentThread.Priority = ThreadPriority.Lowest;
					// Enumerating a ConcurrentDictionary while the handlers add entries is
					// allowed; entries added during the loop may or may not be visited in this
					// pass.
					foreach (KeyValuePair<string, IInventoryMaterialDataModel> materialToDistill in MatsDistillQueue)
					{
						try
						{
							var dataModel = materialToDistill.Value;

							MDLDistillerData mdlDistillerData = new MDLDistillerData();

							//  operate with its own transaction, because the distiller needs its own temporary data while extracting
							//  this should never be passed to any juggler
							using (ITransactionApi transaction = _transactor.PushTransaction())
							{
								// The temporary material exists only inside this transaction and
								// is destroyed before the transaction ends.
								MaterialMapUpdater updater = CreateMaterialInRaytracer(dataModel, transaction);
								// Texture size comes from user settings here, unlike the fixed 512
								// used by DistillSync.
								transaction.ProcessMDLDistiller(updater.MaterialName, _userSettings.DistillerTextureWidth, _userSettings.DistillerTextureHeight, ref mdlDistillerData);
								updater.Destroy(transaction);
							}

							UpdateMaterial(dataModel, mdlDistillerData);
						}
						catch (Exception ex)
						{
							// A failed material is logged and still removed below, so it is
							// retried only when an event queues it again.
							Log.Error(ex.Message);
						}

						// Removed unless queued again with a newer model meanwhile.
						((ICollection<KeyValuePair<string, IInventoryMaterialDataModel>>)MatsDistillQueue).Remove(materialToDistill);
					}
				}
				finally
				{
					Monitor.Exit(LockObject);
				}
			}
		}

		/// <summary>
		/// Builds a MaterialMapUpdater with a fresh UniqueNamer and texture caching off, and
		/// initializes it inside the given transaction. The caller must call Destroy on the result
		/// with that same transaction.
		/// </summary>
		private static MaterialMapUpdater CreateMaterialInRaytracer(IInventoryMaterialDataModel dataModel, ITransactionApi transaction)
		{
			var updater = new MaterialMapUpdater(_transactor, new UniqueNamer(), _documentMapper, _context, _context?.Get<DelayedBatchOperator>(), _context?.Get<IAnimationAssetAccessor>(), _userSettings) { CacheTextures = false };

			updater.Initialize(dataModel, null, false, transaction, false, true);
			return updater;
		}

		private static void UpdateMaterial(IInventoryMaterialDataModel dataModel, MDLDistillerData mdlDistillerData, bool inSync = false)
		{
			// The cast throws InvalidCastException for any material that is not a
			// GenericMdlMaterial; the queue holds only such materials.
			GenericMdlMaterial material = (GenericMdlMaterial) dataModel.Material;
			// Color checked with gamma off and on.  Correct color matched when gamma on.
			material.DiffuseColor = new Color3F(mdlDistillerData.DiffuseColor.X, mdlDistillerData.DiffuseColor.Y, mdlDistillerData.DiffuseColor.Z).Gamma();
			// Diffuse and glossy colors pass through Gamma(); transparency, attenuation and
			// subsurface colors are copied as they are.
			material.SpecularColor = new Color3F(mdlDistillerData.GlossyColor.X, mdlDistillerData.GlossyColor.Y, mdlDistillerData.GlossyColor.Z).Gamma(); 
			material.PbrSpecular = mdlDistillerData.GlossyWeight;
			material.SpecularRoughness = mdlDistillerData.GlossyRoughness;
			material.IndexOfRefraction = mdlDistillerData.IndexOfRefraction;
			material.PbrMetallic = mdlDistillerData.Metallic;
			material.ClearcoatRoughness = mdlDistillerData.ClearCoatRoughness;
			material.PbrClearcoatAmount = mdlDistillerData.ClearCoatAmount;
			material.PbrTransparency = mdlDistillerData.Transparency;
			material.TransparencyColor = new Color3F(mdlDistillerData.TransparencyColor.X, mdlDistillerData.TransparencyColor.Y, mdlDistillerData.TransparencyColor.Z);
			material.Anisotropy = mdlDistillerData.Anisotropy;
			material.AnisotropyRotation = mdlDistillerData.AnisotropyRotation;
			// The distiller's thin-walled flag becomes two-sided rendering.
			material.TwoSidedRendering = mdlDistillerData.ThinWalled;
			material.PbrColorDensity = mdlDistillerData.ColorDensity;
			material.AttenuationColor = new Color3F(mdlDistillerData.AttenuationColor.X, mdlDistillerData.AttenuationColor.Y, mdlDistillerData.AttenuationColor.Z);
			material.SubSurfaceColor = new Color3F(mdlDistillerData.SubSurfaceColor.X, mdlDistillerData.SubSurfaceColor.Y, mdlDistillerData.SubSurfaceColor.Z);

			// Each map is added only when the distiller returned non-empty data, so this
			// dictionary can end up empty.
			Dictionary<TextureLookupType, TextureWrapper> distTextures = new Dictionary<TextureLookupType, TextureWrapper>();


			LoadDistillationTexture(mdlDistillerData.DiffuseTextureData, TextureLookupType.DiffuseLookup, distTextures);
			LoadDistillationTexture(mdlDistillerData.BumpMapTextureData, TextureLookupType.BumpLookup, distTextures);
			LoadDistillationTexture(mdlDistillerData.RoughnessTextureData, TextureLookupType.RoughLookup, distTextures);
			LoadDistillationTexture(mdlDistillerData.GlossyTextureData, TextureLookupType.SpecularLookup, distTextures);
			LoadDistillationTexture(mdlDistillerData.AlphaTextureData, TextureLookupType.AlphaLookup, distTextures);
			LoadDistillationTexture(mdlDistillerData.MetallicTextureData, TextureLookupType.Metalness, distTextures);
			LoadDistillationTexture(mdlDistillerData.AnisotropyTextureData, TextureLookupType.AnisotropyLookup, distTextures);
			LoadDistillationTexture(mdlDistillerData.AnisotropyRotationTextureData, TextureLookupType.AnisotropyRotationLookup, distTextures);

			// When a glossy texture exists, the distilled glossy color set above is replaced with
			// white.
			if (HasTexture(mdlDistillerData.GlossyTextureData))
			{
				material.SpecularColor = Daldarix.Common.Base.Types.Color3F.White;
			}

			IInventoryMaterialDataModel materialToSend;

			// For undo/redo document models, DistTextures is set directly on the document model,
			// and the matching animation model is looked up to receive the change. Other models
			// receive the change themselves.
			if (dataModel.DataProvider is IUndoRedoDataProvider)
			{
				((InventoryMaterialDataModel)dataModel).DistTextures = distTextures;
				// if we are in-sync, we need to make sure we fetch the material from the animation document
				// which is the same document as the raytracer in an insync scenario
				materialToSend =
					_animationDataProvider.GetMappedDataModelDocumentToAnimation<IInventoryMaterialDataModel>(dataModel);
			}
			else
			{
				materialToSend = dataModel;
			}

			// With no mapped animation model there is nothing to notify, so the property change is
			// skipped.
			if (materialToSend is null)
			{
				return;
			}

			try
			{
				// Failures here are logged only; the scalar values set above stay on the material.
				_animationChanger.ChangeProperty(materialToSend, nameof(materialToSend.DistTextures), distTextures);
			}
			catch (Exception e)
			{
				Log.Error(e.Message);
			}
		}

		/// <summary>
		/// A null texture or a zero width or height means the distiller produced no map.
		/// </summary>
		private static bool HasTexture(DistillerTextureData textureData)
		{
			return textureData != null && textureData.Width != 0 && textureData.Height != 0;
		}

		/// <summary>
		/// Copies Width × Height × PixelSize bytes from the unmanaged pointer and repacks them at
		/// four bytes per pixel: byte 0 blue, 1 green, 2 red, 3 alpha. It then stores the result as
		/// an ARGB8 TextureWrapper under its lookup type. Example: a 2 by 2 map with PixelSize 3
		/// reads 12 source bytes and fills a 16-byte buffer.
		/// </summary>
		private static void LoadDistillationTexture(DistillerTextureData textureData, TextureLookupType textureLookupType, Dictionary<TextureLookupType, TextureWrapper> distTextures)
		{
			if(!HasTexture(textureData))
			{
				return;
			}

			// void* to byte array.
			int length = textureData.Width * textureData.Height * textureData.PixelSize;
			byte[] pixelData = new byte[length];
			Marshal.Copy(textureData.PixelData, pixelData, 0, length);

			// fix pixels to use RGBA in case renderer is using all 3 channels stacked.
			byte[] argb = new byte[(textureData.Width * textureData.Height) * 4];

			// Only the first channel of each source pixel is used, as alpha over white; a source
			// byte of 0 gives fully transparent white and 255 gives opaque white.
			if (textureLookupType == TextureLookupType.AlphaLookup)
			{
				// Alpha Map stores its information so that 0 (Black) is Invisible and 1 (White) is Visible.
				int pixelPosition = 0;
				for(int i = 0; i < argb.Length; i += 4)
				{
					argb[i + 0] = 255;
					argb[i + 1] = 255;
					argb[i + 2] = 255;

					argb[i + 3] = pixelData[pixelPosition];
					pixelPosition += textureData.PixelSize;
				}
			}
			else if (/*isBackwardsMapToMDLMain*/
				textureLookupType == TextureLookupType.Metalness || 
				textureLookupType == TextureLookupType.RoughLookup || 
				textureLookupType == TextureLookupType.AnisotropyLookup ||
				textureLookupType == TextureLookupType.AnisotropyRotationLookup)
				{
					// Single-channel maps: the first source channel goes to byte 2 of each pixel,
					// and the other three bytes are 255.
					int pixelPosition = 0;
					for (int i = 0; i < argb.Length; i += 4)
					{
						argb[i + 0] = 255;
						argb[i + 1] = 255;
						argb[i + 2] = pixelData[pixelPosition];
						argb[i + 3] = 255;
						pixelPosition += textureData.PixelSize;
					}

				}
			else if (/*isForwardMapToMDLMain*/
				textureLookupType == TextureLookupType.DiffuseLookup ||
				textureLookupType == TextureLookupType.SpecularLookup ||
				textureLookupType == TextureLookupType.BumpLookup)
			{

				// Bump maps are flipped when the renderer's distilled normal maps are not in
				// DirectX convention. Diffuse and specular maps are converted when the renderer
				// reports sRGB output.
				bool flipHorizontal = false;
				bool convertColorFromSrgbToLinear = false;
				if (textureLookupType == TextureLookupType.BumpLookup)
				{
					flipHorizontal =  _transactor.ForceStellar ?
									   !((IRendererApi)_rendererApiManager.StellarVizApi).Details.DistilledNormalMapsInDirectXConvention :
					                   !_rendererApiManager.RendererApi.Details.DistilledNormalMapsInDirectXConvention;
				}
				else
				{
					convertColorFromSrgbToLinear = _transactor.ForceStellar ?
													((IRendererApi)_rendererApiManager.StellarVizApi).Details.DistilledColorTexturesAreInsRGBSpace :
													 _rendererApiManager.RendererApi.Details.DistilledColorTexturesAreInsRGBSpace;
				}
				// Read for all three map types but used only when convertColorFromSrgbToLinear is
				// true.
				float gamma = _transactor.ForceStellar ? 
								((IRendererApi) _rendererApiManager.StellarVizApi).Details.DistilledColorTexturesGamma : 
                              _rendererApiManager.RendererApi.Details.DistilledColorTexturesGamma;

				int pixelPosition = 0;
				for (int i = 0; i < argb.Length; i += 4)
				{
					// Reads three bytes per pixel, so this branch needs PixelSize of at least 3.
					byte r = pixelData[pixelPosition];
					byte g = pixelData[pixelPosition + 1];
					byte b = pixelData[pixelPosition + 2];

					if (convertColorFromSrgbToLinear)
					{
						Color3F color3F = new Color3F(r, g, b);
                        // Each component is raised to the renderer's gamma, then scaled by 255 and
                        // truncated to a byte. Example: 0.5 with gamma 2.2 gives about 0.218,
                        // stored as 55.
                        color3F = new Color3F((float)Math.Pow(color3F.R, gamma), (float)Math.Pow(color3F.G, gamma), (float)Math.Pow(color3F.B, gamma));
						r = (byte)(color3F.R * 255f);
						g = (byte)(color3F.G * 255f);
						b = (byte)(color3F.B * 255f);
					}

					argb[i + 3] = 255;
					argb[i + 2] = r;
					argb[i + 1] = g;
					argb[i + 0] = b;
					
					pixelPosition += textureData.PixelSize;
				}

				if (flipHorizontal)
				{
					argb = StellarTextureUtils.FlipHorizontal(textureData.Width, textureData.Height, argb);
				}
			}
			else
			{
				// Every call in UpdateMaterial uses one of the types handled above; any other type
				// would leave argb all zeros and still produce a texture.
				Log.Debug("Unable to determine correct PixelSize!!");
			}

			ImageBuffer buffer = new ImageBuffer
			{
				Format = ImageBufferFormat.ARGB8,
				Width = textureData.Width,
				Height = textureData.Height,
				PixelData = argb,
			};

			var image = new Daldarix.Exchange.Imaging.Types.Image
			{
				PrimaryImageBuffer = buffer,
			};

			TextureWrapper textureWrapper = new TextureWrapper();
			// The texture is named after the lookup type's enum name.
			textureWrapper.InitializeFromImage(image, textureLookupType.ToString());

			// Assigning by key means a second call with the same lookup type replaces the first
			// texture.
			distTextures[textureLookupType] = textureWrapper;
		}
	}
}
