/*
 * Distills inventory materials into simpler material values and textures. Each material is first
 * built on the renderer side by a MaterialMapUpdater inside a transaction. ProcessMDLDistiller
 * then fills an MDLDistillerData, whose colors, glossy values and textures are written back to the
 * model's GenericMdlMaterial. Initialize must run first: it stores every collaborator in static
 * fields and can start a timer that drains MatsDistillQueue. DistillSync handles one material at
 * once. DistillSync, the timer callback and Pause all take LockObject with TryEnter, so a caller
 * that finds it held skips its work instead of waiting, and the shared mapUpdater field is used
 * only under that lock.
 */
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Extensions;
using Daldarix.Common.Base.Threading.Interfaces;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Texture;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
using Microsoft.Practices.ObjectBuilder;
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    public static class DistillationManager
    {
        /// <summary>
        /// Timer schedule in milliseconds: the first callback comes 1000 ms after Initialize or
        /// UnPause, then one every 3000 ms.
        /// </summary>
        private const int TIMER_CALLBACK_DUE_TIME = 1000;
        private const int TIMER_CALLBACK_PERIOD = 3000;

        /// <summary>
        /// Every holder takes this lock with Monitor.TryEnter, so a busy lock makes the caller
        /// return instead of blocking.
        /// </summary>
        private static readonly object LockObject = new object();
        private static readonly ILog Log = LogManager.GetLogger();
        private static IRendererApiManager _rendererApiManager;
        private static IUserSettings _userSettings;
        private static IAnimationChanger _animationChanger;
        private static IAnimationDataProvider _animationDataProvider;
        private static IMainWindowViewModel _mainWindowViewModel;
        private static DocumentTransactor _transactor;
        private static IContext _context;
        private static IDocumentMapper _documentMapper;
        private static Timer _timer;
        /// <summary>
        /// Holds the updater for the material being distilled right now; it is created by
        /// CreateMaterialInIray and reset to null after each distillation.
        /// </summary>
        private static MaterialMapUpdater mapUpdater;
        /// <summary>
        /// Pending materials for the timer callback. Adding a key that is already queued replaces
        /// its model, so only the latest model for each key is distilled.
        /// </summary>
        public static ConcurrentDictionary<string, IInventoryMaterialDataModel> MatsDistillQueue { get; set; } = new ConcurrentDictionary<string, IInventoryMaterialDataModel>();

        /// <summary>
        /// Must run before any other member, since every path uses _transactor and _userSettings.
        /// With startTimer false no timer exists, so Pause and UnPause have nothing to change.
        /// </summary>
        public static void Initialize(IRendererApiManager rendererApiManager, IUserSettings userSettings, IAnimationChanger uiChanger, IMainWindowViewModel mainWindowViewModel, IContext context, bool startTimer = true)
        {
            _context = context;
            _rendererApiManager = rendererApiManager;
            _userSettings = userSettings;
            _animationChanger = uiChanger;
            _mainWindowViewModel = mainWindowViewModel;
            // With a null context these two fields stay null.
            _documentMapper = context?.Get<IDocumentMapper>();
            _animationDataProvider = context?.Get<IAnimationDataProvider>();

            _transactor = new DocumentTransactor(rendererApiManager);
            _transactor.ForceIray = true;

            if (startTimer)
            {
                // System.Threading.Timer runs its callbacks on thread-pool threads, so a tick can
                // overlap a DistillSync call; LockObject decides which of them runs.
                _timer = new Timer(DistillTimerCallback,
                    null,
                    TIMER_CALLBACK_DUE_TIME,
                    TIMER_CALLBACK_PERIOD);
            }

            // Set last, so that on this thread Initialized reads true only once all fields are
            // assigned.
            Initialized = true;
        }

        public static void Pause()
        {
            // TryEnter returns false while a distillation holds the lock, and then the timer keeps
            // running. On success the lock is released once the timer has been stopped.
            bool lockedObject = Monitor.TryEnter(LockObject);
            if (lockedObject)
            {
                try
                {
                    // Passing -1 for both values (Timeout.Infinite) stops further callbacks. No
                    // distillation can be running here, because this thread holds the lock.
                    _ = _timer.Change(-1, -1);
                }
                finally
                {
                    Monitor.Exit(LockObject);
                }
            }
        }

        public static void UnPause()
        {
            // Restarts the timer with the original schedule. Calling it before Initialize with
            // startTimer set throws, because _timer is still null.
            _ = _timer.Change(TIMER_CALLBACK_DUE_TIME, TIMER_CALLBACK_PERIOD);
        }

        public static bool Initialized { get; private set; }

        /// <summary>
        /// Distills one material right away at a fixed 512 by 512 texture size and passes inSync
        /// true, so the textures are assigned directly to the model. If the timer is distilling,
        /// the lock is held and this call returns without doing anything.
        /// </summary>
        public static void DistillSync(IInventoryMaterialDataModel dataModel)
        {
            var lockedObject = Monitor.TryEnter(LockObject);
            if (!lockedObject)
            {
                return;
            }
            try
            {
                using (var transaction = _transactor.PushTransaction())
                {
                    var stringMatName = CreateMaterialInIray(dataModel, transaction);

                    var data = new MDLDistillerData();
                    // The distiller fills data through the ref parameter.
                    transaction.ProcessMDLDistiller(stringMatName, 512, 512, ref data);

                    UpdateMaterial(dataModel, data, true);

                    // Destroy gets the transaction that created the material, so it has to run
                    // before the using block disposes it.
                    mapUpdater.Destroy(transaction);
                    mapUpdater = null;
                }
            }
            finally
            {
                Monitor.Exit(LockObject);
            }
        }

        /// <summary>
        /// Timer entry point; state is not used.
        /// </summary>
        public static void DistillTimerCallback(object state)
        {
            var lockedObject = Monitor.TryEnter(LockObject);
            if (!lockedObject)
            {
                return;
            }
            try
            {
                // Returning here still runs the finally block, so the lock is released.
                if (MatsDistillQueue.Count == 0)
                {
                    return;
                }
                // Distillation is held back in one case only: New display method with a Builder
                // viewport and a render engine other than Iray. The queue is kept and checked
                // again on the next tick.
                if (_userSettings.DisplayMethod == DisplayMethodEnum.New &&
                    _mainWindowViewModel?.CurrentViewport?.ViewportViewType == ViewportViewType.Builder)
                {
                    if (_userSettings.RenderEngine != RenderEngine.Iray)
                    {
                        return;
                    }
                }

                // Lowers the priority of the pool thread that runs this tick, so that distillation
                // competes less with other threads.
                System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Lowest;
                using (var transaction = _transactor.PushTransaction())
                {
                    try
                    {
                        // Enumerating a ConcurrentDictionary does not throw if entries are added
                        // meanwhile. A material that throws is logged and dropped; each handled
                        // entry is removed unless it was queued again with a newer model meanwhile.
                        foreach (var matToDistill in MatsDistillQueue)
                        {
                            try
                            {
                                var dataModel = matToDistill.Value;

                                var stringMatName = CreateMaterialInIray(dataModel, transaction);

                                var data = new MDLDistillerData();
                                // Unlike DistillSync, the texture size comes from the user
                                // settings.
                                transaction.ProcessMDLDistiller(stringMatName, _userSettings.DistillerTextureWidth, _userSettings.DistillerTextureHeight, ref data);

                                // inSync stays false, so the textures are applied through the
                                // animation changer.
                                UpdateMaterial(dataModel, data);

                                mapUpdater.Destroy(transaction);
                                mapUpdater = null;
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex.Message);
                            }

                            ((System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<string, IInventoryMaterialDataModel>>)MatsDistillQueue).Remove(matToDistill);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures outside the handling of a single material, such as one
                        // thrown while enumerating the queue.
                        Log.Error(ex.Message);
                    }
                }
            }
            finally
            {
                Monitor.Exit(LockObject);
            }
        }

        /// <summary>
        /// Replaces the shared mapUpdater field, which DistillSync and the timer pass later
        /// destroy. The field is only safe to use while LockObject is held.
        /// </summary>
        private static string CreateMaterialInIray(IInventoryMaterialDataModel dataModel, ITransactionApi transaction)
        {
            // A new UniqueNamer is made for each call.
            mapUpdater = new MaterialMapUpdater(_transactor,
                         new UniqueNamer(),
                         _documentMapper,
                         _context,
                         _context?.Get<DelayedBatchOperator>(),
                         _context?.Get<IAnimationAssetAccessor>(),
                         _userSettings
             );
            mapUpdater.Initialize(dataModel,
                null,
                false,
                transaction);

            // This name is what ProcessMDLDistiller receives to find the material.
            return mapUpdater.MaterialName;
        }

        /// <summary>
        /// Casts the model's Material to GenericMdlMaterial, so any other material type throws
        /// InvalidCastException. The distilled values and up to four textures are applied to it.
        /// </summary>
        private static void UpdateMaterial(IInventoryMaterialDataModel dataModel, MDLDistillerData mdlDistillerData, bool inSync = false)
        {
            var material = (GenericMdlMaterial)dataModel.Material;

            material.DiffuseColor = new Color3F(mdlDistillerData.DiffuseColor.X, mdlDistillerData.DiffuseColor.Y, mdlDistillerData.DiffuseColor.Z);
            material.SpecularColor = new Color3F(mdlDistillerData.GlossyColor.X, mdlDistillerData.GlossyColor.Y, mdlDistillerData.GlossyColor.Z);
            // GlossyWeight is cast to float and stored as the specular exponent.
            material.SpecularExponent = (float)mdlDistillerData.GlossyWeight;
            material.Roughness = mdlDistillerData.GlossyRoughness;
            material.IndexOfRefraction = mdlDistillerData.IndexOfRefraction;
            // A texture that is null or has a zero size gets no entry, so this dictionary can end
            // up empty.
            var distTextures = new System.Collections.Generic.Dictionary<TextureLookupType, TextureWrapper>();
            LoadDistillationTexture(mdlDistillerData.DiffuseTextureData, TextureLookupType.Diffuse, distTextures);
            LoadDistillationTexture(mdlDistillerData.BumpMapTextureData, TextureLookupType.Bump, distTextures);
            LoadDistillationTexture(mdlDistillerData.RoughnessTextureData, TextureLookupType.Roughness, distTextures);
            LoadDistillationTexture(mdlDistillerData.GlossyTextureData, TextureLookupType.Specular, distTextures);

            // With a glossy texture present, the GlossyColor assigned above is replaced by white.
            if (HasTexture(mdlDistillerData.GlossyTextureData))
            {
                material.SpecularColor = Color3F.White;
            }

            // The application dispatcher is used when one exists, so model changes run on the UI
            // thread.
            (System.Windows.Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher).Invoke(new Action(() =>
            {
                // Dispatcher.Invoke is synchronous, so the caller waits until DistTextures has
                // been applied. The non-sync path uses the model itself when its provider is an
                // animation provider; otherwise it uses the matching animation model.
                if (inSync)
                {
                    ((InventoryMaterialDataModel)dataModel).DistTextures = distTextures;
                }
                else
                {
                    try
                    {
                        _animationChanger.ChangeProperty(
                            dataModel.DataProvider is IAnimationDataProvider
                            ? dataModel
                            : _animationDataProvider.GetMappedDataModelDocumentToAnimation<IInventoryMaterialDataModel>(dataModel),
                            "DistTextures", distTextures);
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and not rethrown, so one failed update does not stop
                        // the queue.
                        Log.Error(ex.Message);
                    }
                }
            }));
        }

        /// <summary>
        /// A texture counts as present only when it is not null and both its width and its height
        /// are nonzero.
        /// </summary>
        private static bool HasTexture(DistillerTextureData textureData)
        {
            return textureData != null && textureData.Width != 0 && textureData.Height != 0;
        }

        /// <summary>
        /// Turns the distiller's float pixels into an ARGB8 TextureWrapper and stores it under
        /// textureLookupType, replacing any earlier entry.
        /// </summary>
        private static void LoadDistillationTexture(DistillerTextureData textureData, TextureLookupType textureLookupType, System.Collections.Generic.Dictionary<TextureLookupType, TextureWrapper> distTextures)
        {
            if (!HasTexture(textureData))
            {
                return;
            }

            // A count of floats, not bytes: 512 by 512 with PixelSize 3 gives 786432 floats copied
            // from unmanaged PixelData.
            var dataSize = textureData.Width * textureData.Height * textureData.PixelSize;
            var managedArray = new float[dataSize];
            Marshal.Copy(textureData.PixelData, managedArray, 0, dataSize);

            // Four output bytes per pixel, whatever the input channel count.
            var resizedTextureData = new byte[textureData.Width * textureData.Height * 4];

            // For one channel, the first three bytes are 255 and the fourth holds the value scaled
            // to 0 to 255. The cast truncates, so 0.5 gives 127.
            if (textureData.PixelSize == 1)
            {
                var count = 0;
                for (var i = 0; i < resizedTextureData.Length; i += 4)
                {
                    resizedTextureData[i] = 255;
                    resizedTextureData[i + 1] = 255;
                    resizedTextureData[i + 2] = 255;
                    resizedTextureData[i + 3] = (byte)(managedArray[count] * 255);

                    count++;
                }
            }
            else if (textureData.PixelSize == 3)
            {
                // For three channels the order is reversed: channel 2 goes to byte 0, channel 1 to
                // byte 1, channel 0 to byte 2, and byte 3 is 255.
                var count = 0;
                for (var i = 0; i < resizedTextureData.Length; i += 4)
                {
                    resizedTextureData[i] = (byte)(managedArray[count + 2] * 255);
                    resizedTextureData[i + 1] = (byte)(managedArray[count + 1] * 255);
                    resizedTextureData[i + 2] = (byte)(managedArray[count] * 255);
                    resizedTextureData[i + 3] = 255;

                    count = count + 3;
                }
            }
            else
            {
                // For any other PixelSize the buffer stays all zero, and a texture is still built
                // from it.
                Log.Debug("Unable to determine correct PixelSize!!");
            }
            var imageBuffer = new ImageBuffer
            {
                Format = ImageBufferFormat.ARGB8,
                Width = textureData.Width,
                Height = textureData.Height,
                PixelData = resizedTextureData
            };

            var image = new Image
            {
                PrimaryImageBuffer = imageBuffer
            };

            var texture = new TextureWrapper();
            // The texture is named after the enum member, for example "Diffuse".
            texture.InitializeFromImage(image, textureLookupType.ToString());
            distTextures[textureLookupType] = texture;
        }
    }
}
