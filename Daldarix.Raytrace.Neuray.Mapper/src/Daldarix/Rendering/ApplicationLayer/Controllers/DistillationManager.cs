/*
 * Turns inventory materials into simpler parameters and textures using the Iray MDL distiller.
 * Each material is created in Iray by a new MaterialMapUpdater, inside a transaction pushed from
 * one shared DocumentTransactor, and then distilled. The resulting colors, glossiness values and
 * textures are written back onto its GenericMdlMaterial and data model. Work arrives either
 * through DistillSync, which runs at once at 512 by 512, or through MatsDistillQueue, which a
 * timer drains in batches at the sizes from user settings. Initialize must run first because every
 * path reads the static services it stores, and one lock keeps a sync call and a timer pass from
 * overlapping.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Texture;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Raytrace.Neuray.Mapper.Mappers;
using MaterialMapUpdater = Daldarix.Raytrace.Neuray.Mapper.Mappers.MaterialMapUpdater;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    public static class DistillationManager
    {
        /// <summary>
        /// Held by DistillSync and by each timer pass. Both take it with TryEnter, so a caller that
        /// finds it taken returns at once without doing any work.
        /// </summary>
        private static readonly object LockObject = new object();
        private static readonly ILog Log = LogManager.GetLogger();
        private static INeurayApiManager _neurayApiManager;
        private static IUserSettings _userSettings;
        private static IAnimationChanger _animationChanger;
        private static IAnimationDataProvider _animationDataProvider;
        private static IMainWindowViewModel _mainWindowViewModel;
        private static DocumentTransactor _transactor;
        private static IContext _context;
        private static IDocumentMapper _documentMapper;
        private static Timer _timer;
        /// <summary>
        /// Set by CreateMaterialInIray for the current material. The caller then destroys it within
        /// the same transaction and clears it. The lock means only one caller uses it at a time.
        /// </summary>
        private static MaterialMapUpdater mapUpdater;

        /// <summary>
        /// Keyed by string, so queuing the same key twice keeps only the later model. The timer
        /// drains this queue; entries added while a pass is running stay queued for a later
        /// pass.
        /// </summary>
        public static ConcurrentDictionary<string, IInventoryMaterialDataModel> MatsDistillQueue { get; set; } =
            new ConcurrentDictionary<string, IInventoryMaterialDataModel>();

        /// <summary>
        /// Stores the services every other member reads, so it must be called before any
        /// distillation. With a null context, the document mapper and animation data provider stay
        /// null. When startTimer is false, no timer is created and the queue drains only when
        /// DistillTimerCallback is called directly.
        /// </summary>
        public static void Initialize(INeurayApiManager neurayApiManager, IUserSettings userSettings,
            IAnimationChanger uiChanger, IMainWindowViewModel mainWindowViewModel,
            IContext context, bool startTimer = true)
        {
            _context = context;
            _neurayApiManager = neurayApiManager;
            _userSettings = userSettings;
            _animationChanger = uiChanger;
            _mainWindowViewModel = mainWindowViewModel;
            _documentMapper = context?.Get<IDocumentMapper>();
            _animationDataProvider = context?.Get<IAnimationDataProvider>();
            _transactor = new DocumentTransactor(neurayApiManager) { ForceIray = true };

            // The first pass fires after 1000 ms, then one fires every 3000 ms. A tick that
            // arrives while a pass still holds the lock returns through the failed TryEnter.
            if (startTimer)
                _timer = new Timer(DistillTimerCallback, null, 1000, 3000);

            // Set only after all fields are assigned, so a true value means the services are in
            // place.
            Initialized = true;
        }

        public static bool Initialized { get; private set; }

        /// <summary>
        /// Distills one material at once at a fixed 512 by 512 texture size, bypassing the queue.
        /// It hands the textures to the model directly rather than through the animation changer.
        /// If a timer pass holds the lock, it returns without distilling. Exceptions are not caught
        /// here; they reach the caller after the lock is released.
        /// </summary>
        public static void DistillSync(IInventoryMaterialDataModel dataModel)
        {
            if (Monitor.TryEnter(LockObject))
                try
                {
                    using (var tr = _transactor.PushTransaction())
                    {
                        var materialName = CreateMaterialInIray(dataModel, tr);

                        var mdlDistillerData = new MDLDistillerData();
                        tr.ProcessMDLDistiller(materialName, 512, 512, ref mdlDistillerData);

                        UpdateMaterial(dataModel, mdlDistillerData, true);
                        // The updater made for this material is destroyed inside the transaction
                        // that created it, before that transaction is disposed.
                        mapUpdater.Destroy(tr);
                        mapUpdater = null;
                    }
                }
                finally
                {
                    Monitor.Exit(LockObject);
                }
        }

        /// <summary>
        /// Processes the whole queue in one pass on a timer thread. It returns early when the queue
        /// is empty or the skip rule below applies, and entries then stay queued for a later tick.
        /// </summary>
        public static void DistillTimerCallback(object state)
        {
            if (Monitor.TryEnter(LockObject))
                try
                {
                    if (MatsDistillQueue.Count == 0)
                        return;

                    // The pass is skipped only when all three hold: the display method is Render,
                    // the current viewport is FixedBoundsPerspective, and the engine is not Iray.
                    // A null view model or viewport fails the middle test, so the pass goes ahead.
                    if (_userSettings.DisplayMethod == DisplayMethodEnum.Render)
                        if (_mainWindowViewModel?.CurrentViewport?.ViewportViewType == ViewportViewType.FixedBoundsPerspective)
                            if (_userSettings.RenderEngine != RenderEngine.Iray)
                                return;

                    // Lowers the priority of whichever thread runs this callback for the rest of
                    // its work.
                    Thread.CurrentThread.Priority = ThreadPriority.Lowest;
                    using (var tr = _transactor.PushTransaction())
                    {
                        try
                        {
                            // One transaction covers the whole batch. A material that throws is
                            // logged and dropped; each handled entry is removed unless it was
                            // queued again with a newer model meanwhile.
                            foreach (var keyPair in MatsDistillQueue)
                            {
                                try
                                {
                                    var mat = keyPair.Value;
                                    var materialName = CreateMaterialInIray(mat, tr);

                                    var mdlDistillerData = new MDLDistillerData();
                                    // Texture size comes from user settings here, unlike the fixed
                                    // 512 in DistillSync.
                                    tr.ProcessMDLDistiller(materialName, _userSettings.DistillerTextureWidth,
                                        _userSettings.DistillerTextureHeight, ref mdlDistillerData);

                                    // inSync stays false, so the textures reach the model through
                                    // the animation changer on the dispatcher.
                                    UpdateMaterial(mat, mdlDistillerData);

                                    mapUpdater.Destroy(tr);
                                    mapUpdater = null;
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex.Message);
                                }

                                ((ICollection<KeyValuePair<string, IInventoryMaterialDataModel>>)MatsDistillQueue)
                                    .Remove(keyPair);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex.Message);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(LockObject);
                }
        }

        private static string CreateMaterialInIray(IInventoryMaterialDataModel dataModel, ITransactionApi transaction)
        {
            mapUpdater = new MaterialMapUpdater(_transactor, new UniqueNamer(),
                _documentMapper, _context,
                _context?.Get<DelayedBatchOperator>(), _context?.Get<IAnimationAssetAccessor>(),
                _userSettings);

            mapUpdater.Initialize(dataModel, null, false, transaction,
                false, true);

            return mapUpdater.MaterialName;
        }

        private static void UpdateMaterial(IInventoryMaterialDataModel dataModel,
            MDLDistillerData mdlDistillerData, bool inSync = false)
        {
            // This is a direct cast, so a material that is not a GenericMdlMaterial throws
            // InvalidCastException. The timer path catches and logs that per entry.
            var material = (GenericMdlMaterial)dataModel.Material;
            material.DiffuseColor =
                new Color3F(mdlDistillerData.DiffuseColor.X, mdlDistillerData.DiffuseColor.Y, mdlDistillerData.DiffuseColor.Z);
            material.SpecularColor =
                new Color3F(mdlDistillerData.GlossyColor.X, mdlDistillerData.GlossyColor.Y, mdlDistillerData.GlossyColor.Z);

            // GlossyWeight is stored as the specular exponent, while the other scalars map one to
            // one.
            material.SpecularExponent = mdlDistillerData.GlossyWeight;
            material.Roughness = mdlDistillerData.GlossyRoughness;
            material.IndexOfRefraction = mdlDistillerData.IndexOfRefraction;

            // Holds only the textures the distiller produced. Empty ones are skipped by
            // LoadDistillationTexture, so this can end with zero to four entries.
            var matDmDistTextures =
                new Dictionary<TextureLookupType, TextureWrapper>();

            LoadDistillationTexture(mdlDistillerData.DiffuseTextureData, TextureLookupType.Diffuse, matDmDistTextures);
            LoadDistillationTexture(mdlDistillerData.GlossyTextureData, TextureLookupType.Specular,
                matDmDistTextures);
            LoadDistillationTexture(mdlDistillerData.BumpMapTextureData, TextureLookupType.Bump, matDmDistTextures);
            LoadDistillationTexture(mdlDistillerData.RoughnessTextureData, TextureLookupType.Roughness,
                matDmDistTextures);

            // The application dispatcher is used when one exists, so model changes run on the UI
            // thread.
            (Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher).Invoke(() =>
            {
                // Invoke is synchronous, so the calling thread waits until this block has run. In
                // sync mode the textures go straight onto the concrete InventoryMaterialDataModel.
                // Otherwise the animation changer sets them, on the model itself when its provider
                // is an IAnimationDataProvider and on the mapped animation model in all other
                // cases.
                if (inSync)
                {
                    ((InventoryMaterialDataModel)dataModel).DistTextures = matDmDistTextures;
                }
                else
                {
                    try
                    {
                        _animationChanger.ChangeProperty(dataModel.DataProvider is IAnimationDataProvider ? dataModel :
                            _animationDataProvider.GetMappedDataModelDocumentToAnimation(dataModel), nameof(dataModel.DistTextures),
                            matDmDistTextures);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.Message);
                    }
                }
            });
        }

        /// <summary>
        /// Converts one distiller float texture into an 8-bit four-channel image and stores it
        /// under the lookup type, replacing any earlier entry. A width or height of zero means
        /// there is no texture, and nothing is added.
        /// </summary>
        private static void LoadDistillationTexture(DistillerTextureData textureData, TextureLookupType textureLookupType,
            Dictionary<TextureLookupType, TextureWrapper> distTextures)
        {
            if (textureData.Width == 0 || textureData.Height == 0)
                return;

            // The float count is width times height times channels. A 2 by 2 texture with
            // PixelSize 3 copies 12 floats from unmanaged memory into a 16-byte output buffer.
            var length = textureData.Width * textureData.Height * textureData.PixelSize;
            var textureValues = new float[length];

            Marshal.Copy(textureData.PixelData, textureValues, 0, length);
            var bgraValues = new byte[textureData.Width * textureData.Height * 4];

            // Single-channel data becomes white, with the value scaled to 0–255 as alpha. A value
            // of 0.5 gives (byte)127.5, which truncates to 127.
            if (textureData.PixelSize == 1)
            {
                var index = 0;
                for (var j = 0; j < bgraValues.Length; j += 4)
                {
                    bgraValues[j] = 255;
                    bgraValues[j + 1] = 255;
                    bgraValues[j + 2] = 255;
                    bgraValues[j + 3] = (byte)(textureValues[index] * 255);
                    index++;
                }
            }
            else if (textureData.PixelSize == 3)
            {
                // Three channels are read as R, G, B and written as bytes B, G, R, A with full
                // alpha. Floats (1, 0.5, 0) give the bytes 0, 127, 255, 255.
                var index = 0;
                for (var j = 0; j < bgraValues.Length; j += 4)
                {
                    bgraValues[j] = (byte)(textureValues[index + 2] * 255);
                    bgraValues[j + 1] = (byte)(textureValues[index + 1] * 255);
                    bgraValues[j + 2] = (byte)(textureValues[index] * 255);
                    bgraValues[j + 3] = 255;
                    index += 3;
                }
            }
            else
            {
                // Any other channel count leaves the byte buffer zero-filled, and a texture is
                // still built and stored from it.
                Log.Debug("Unable to determine correct PixelSize!!");
            }

            var imageBuffer = new ImageBuffer
            {
                Format = ImageBufferFormat.ARGB8,
                Width = textureData.Width,
                Height = textureData.Height,
                PixelData = bgraValues
            };

            var image = new Exchange.Imaging.Types.Image { PrimaryImageBuffer = imageBuffer };

            var textureWrapper = new TextureWrapper();
            // The lookup type's name is passed as the texture's name string.
            textureWrapper.InitializeFromImage(image, textureLookupType.ToString());

            distTextures[textureLookupType] = textureWrapper;
        }
    }
}
