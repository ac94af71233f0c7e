namespace Daldarix.Raytrace.Neuray.Viewer.View
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;

    using Daldarix.Common.Base.General;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.Currents;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;
    using Daldarix.ObjectPanarchy.Panarchy;
    using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
    using Daldarix.Raytrace.Neuray.Viewer.Drawing;
    using Daldarix.Raytrace.Neuray.Viewer.Interfaces;

    using Microsoft.Practices.ObjectBuilder;
    using RenderTargetOptions = Daldarix.Common.Interfaces.Raytrace.RenderTargetOptions;

    #endregion

    /// <summary>
    /// Provides and manages <see cref="RenderTarget"/>s.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class NeurayRenderTargets : INeurayRenderTargets, IViewportInformation, INotifyPropertyChanged, IBuilderAware
    {
        #region Fields

        /// <summary>
        /// Connection to the current currents
        /// </summary>
        private readonly IAnimationCurrents animationCurrents;

        /// <summary>
        /// Connection to the neray API
        /// </summary>
        private readonly INeurayApiManager neurayApiManager;

        /// <summary>
        /// Application context
        /// </summary>
        private readonly IContext context;

        /// <summary>
        /// Application resolution settings
        /// </summary>
        private readonly IResolutionSettings resolutionSettings;

        /// <summary>
        /// SizeDivisor is the factor with which we divide the bufferSize to get the output size.
        /// Therefore a higher value means smaller renderings.
        /// </summary>
        private int pixelScale = 1;

        /// <summary>
        /// Minimum extent of the tile-only render target. Only relevant if tileBounds is not zero.
        /// </summary>
        private Int2 tileBoundMin = new Int2(0, 0);

        /// <summary>
        /// Maximum extent of the tile-only render target. Only relevant if tileBounds is not zero.
        /// </summary>
        private Int2 tileBoundMax = new Int2(Int32.MaxValue, Int32.MaxValue);

        /// <summary>
        /// Camera we're currently watching for property changes
        /// </summary>
        private ICameraDataModel hookedCamera;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="NeurayRenderTargets"/> class.
        /// </summary>
        public NeurayRenderTargets(
            IContext context,
            IResolutionSettings resolutionSettings,
            IAnimationCurrents animationCurrents,
            INeurayApiManager neurayApiManager)
        {
            this.context = context;
            this.resolutionSettings = resolutionSettings;
            this.animationCurrents = animationCurrents;
            this.neurayApiManager = neurayApiManager;

            // Init data structures
            this.TargetTextures = new List<List<NeurayRenderTargetTextureAssetUsage>>();

            // Subscribe to settings
            this.resolutionSettings.PropertyChanged += this.ResolutionSettingsPropertyChanged;
        }

        #endregion

        #region Events

        /// <summary>
        /// Fires when one of the NeurayRenderTargets properties has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the target that is regularly used to render (i.e., rough visualization during work, not ray tracer)
        /// </summary>
        public IRenderTarget NormalModeTarget { get; set; }

        /// <summary>
        /// Gets or sets the target copy for the current manager user, unreentrant
        /// </summary>
        public ICopiedRenderTargetProvider NormalModeCopy { get; set; }

        /// <summary>
        /// Gets or sets the current target's textures
        /// </summary>
        private List<List<NeurayRenderTargetTextureAssetUsage>> TargetTextures { get; set; }

        /// <summary>
        /// Gets whether or not the NormalModeTarget exists
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// INeurayRenderTargets
        /// Gets the current render target size
        /// </summary>
        public Int2 CurrentSize => this.GetNormalModeSize();

        /// <summary>
        /// IViewportInformation
        /// Gets the current render target size
        /// </summary>
        public Int2 CurrentPixelDimensions => this.NormalModeTarget == null ? new Int2(0, 0) : new Int2(this.NormalModeTarget.Width / this.PixelScale, this.NormalModeTarget.Height / this.PixelScale);

        /// <summary>
        /// The scale factor that gets applied to the render target before drawing.
        /// </summary>
        public int PixelScale
        {
            get
            {
                return this.pixelScale;
            }
            set
            {
                // Values below 1 are clamped to 1, so the divisions in CurrentPixelDimensions
                // never divide by zero.
                if (value < 1)
                {
                    value = 1;
                }

                // Setting the same value again does not reapply descaling and raises no event.
                if (this.pixelScale != value)
                {
                    this.pixelScale = value;
                    this.UpdatePixelScale();
                }
            }
        }

        /// <summary>
        /// IViewportInformation
        /// Renderer's tile-only rendering lower bound
        /// </summary>
        public Int2 TileBoundMin
        {
            get
            {
                return this.tileBoundMin;
            }

            set
            {
                this.tileBoundMin = value;
                this.PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        /// <summary>
        /// IViewportInformation
        /// Renderer's tile-only rendering upper bound
        /// </summary>
        public Int2 TileBoundMax
        {
            get
            {
                return this.tileBoundMax;
            }

            set
            {
                this.tileBoundMax = value;
                this.PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        #endregion

        #region Methods

        #region IBuilderAware

        /// <summary>
        /// IBuilder callback, triggered after OnBuiltUp
        /// </summary>
        public void OnBuiltUp(string id)
        {
            this.animationCurrents.CurrentsChanged += this.AnimationCurrentsOnCurrentsChanged;

            // The camera is hooked at build time, so StereoMode changes are seen even before any
            // currents change.
            this.hookedCamera = this.animationCurrents.CurrentCamera;
            if (this.hookedCamera != null)
            {
                this.hookedCamera.PropertyChanged += this.HookedCameraOnPropertyChanged;
            }
        }

        /// <summary>
        /// IBuilder callback, triggered after OnTearingDown
        /// </summary>
        public void OnTearingDown()
        {
            if (this.hookedCamera != null)
            {
                // Unhooking mirrors OnBuiltUp, so a torn-down instance no longer reacts to camera
                // or currents changes.
                this.hookedCamera.PropertyChanged -= this.HookedCameraOnPropertyChanged;
            }

            this.animationCurrents.CurrentsChanged -= this.AnimationCurrentsOnCurrentsChanged;
        }

        #endregion

        /// <summary>
        /// A setting changed, update destination size if relevant
        /// </summary>
        private void ResolutionSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the Resolution setting affects the target size.
            if (e.PropertyName == "Resolution")
            {
                // If the change did not actually impact our current size, don't bother doing anything
                var newSize = this.GetNormalModeSize();
                // The comparison uses the undivided size, because SetSize takes the full
                // resolution and PixelScale is applied separately through SetDescaling.
                if (this.NormalModeTarget != null && this.NormalModeTarget.Width == newSize.X && this.NormalModeTarget.Height == newSize.Y)
                {
                    return;
                }

                // When no target exists yet, UpdateSizes only raises the size events.
                this.UpdateSizes();
            }
        }

        /// <summary>
        /// Currents Callback: Animation is any currents, not currently used since all workspace currents are animation currents
        /// </summary>
        private void AnimationCurrentsOnCurrentsChanged(object sender, CurrentsChangedEventArgs currentsChangedEventArgs)
        {
            // Observe camera property changes for reset purposes
            if (this.hookedCamera != null)
            {
                // The previous camera is unhooked before it is replaced. Otherwise it would keep
                // raising rebuilds, and its event would keep this object reachable.
                this.hookedCamera.PropertyChanged -= this.HookedCameraOnPropertyChanged;
            }

            this.hookedCamera = this.animationCurrents.CurrentCamera;
            if (this.hookedCamera != null)
            {
                this.hookedCamera.PropertyChanged += this.HookedCameraOnPropertyChanged;
            }

            // Make sure the target is up to date with current layer dimensions
            this.EnsureBufferTargetsAreUpToDate();
        }

        /// <summary>
        /// Currently active camera changed settings or properties. Inspect and potentially ensure the render targets is updated
        /// </summary>
        private void HookedCameraOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only StereoMode changes the layer layout. Other camera properties are ignored.
            if (propertyChangedEventArgs.PropertyName == "StereoMode")
            {
                // We need to rebuild our target so it uses 2 layers,
                // or so it is a single layer instead.
                this.EnsureBufferTargetsAreUpToDate();
            }
        }

        /// <summary>
        /// Causes layers to be properly created for the curent camera state (used after changing the camera type)
        /// </summary>
        private void EnsureBufferTargetsAreUpToDate()
        {
            // Bail if our target isn't valid right now (happens if there's zero dimensions in the viewport, etc)
            if (this.hookedCamera == null || this.NormalModeTarget == null)
            {
                // With no target there is nothing to reshape. With no camera, InitializeTargets
                // could not read StereoMode.
                return;
            }

            // If number of layers does not match current camera setting...
            if (this.hookedCamera.StereoMode == CameraStereoTypes.Mono)
            {
                // We don't want stereo: if we have no stereo and one layer already, we're done.
                if (this.NormalModeTarget.GetBufferCount() == 1 && this.NormalModeTarget.GetLayerCount(0) == 1)
                {
                    // Mono is current only with exactly one buffer that holds one layer. Any other
                    // shape is rebuilt.
                    return;
                }

                // We need to reinitialize, to destroy extra layers.
                this.Shutdown();
                // Shutdown disposes the old target, its textures and its copy provider before
                // InitializeTargets creates new ones. Resizing an existing target cannot change
                // its layer count.
                this.InitializeTargets();
            }
            else
            {
                // We want stereo: if we have stereo and two layers already, only the size may need to follow the stereo mode.
                if (this.NormalModeTarget.GetBufferCount() == 1 && this.NormalModeTarget.GetLayerCount(0) == 2)
                {
                    // Stereo is current only with exactly one buffer that holds two layers.
                    this.UpdateSizes();
                    return;
                }

                // We need to reinitialize, to create the second layer.
                this.Shutdown();
                this.InitializeTargets();
            }
        }

        /// <summary>
        /// Initializes the targets.
        /// </summary>
        public void InitializeTargets()
        {
            // hookedCamera must not be null, because its StereoMode picks the layer count below.
            // This method is meant to run after OnBuiltUp found a current camera.
            var neuray = this.neurayApiManager.Neuray;

            this.NormalModeTarget = neuray.CreateRenderTarget(RenderTargetOptions.Default, null);
            this.NormalModeCopy = this.context.Get<ICopiedRenderTargetProvider>();

            // In stereo mode, we need two layers.
            if (this.hookedCamera.StereoMode == CameraStereoTypes.Mono)
            {
                // One layer for mono and two for stereo. EnsureBufferTargetsAreUpToDate checks for
                // exactly these counts when deciding whether to rebuild.
                this.NormalModeTarget.SetBufferTarget(0, "result", 1);
            }
            else
            {
                this.NormalModeTarget.SetBufferTarget(0, "result", 2);
            }

            // Make sure the screen buffer is the right size and the right down scale from start
            this.UpdateSizes();
            // Sizing comes first so the new target has its dimensions before descaling is applied.
            // UpdateSizes also sets IsInitialized.
            this.UpdatePixelScale();

            // Notify
            PropertyChangedEventHandlerExtensions.RaisePropertyChanged(this.PropertyChanged, this, "CurrentSize");
        }

        /// <summary>
        /// Shuts down the targets, losing them. No-op if already shutdown.
        /// </summary>
        public void Shutdown()
        {
            // These go distinctly first, because they reference this.mNormalModeTarget
            if (this.NormalModeTarget != null)
            {
                // Shutdown the normal target and set it to null.
                lock (this.NormalModeTarget)
                {
                    // The lock expression is evaluated once, so nulling the property inside the
                    // block is fine: the lock is still held and released on the old instance.
                    // Other code that locks NormalModeTarget is kept out while it is disposed.
                    this.NormalModeTarget.Dispose();
                    this.NormalModeTarget = null;
                }
            }

            // Texture usages are disposed after the target, across every buffer and layer, and the
            // list is cleared. GetTextureAsset then builds fresh usages bound to the next
            // NormalModeCopy instead of reusing ones tied to the old copy provider.
            foreach (var bufferTextures in this.TargetTextures)
            {
                foreach (var layerTexture in bufferTextures)
                {
                    layerTexture.Dispose();
                }
            }

            this.TargetTextures.Clear();

            // The target provider for unreentrant copied rendertarget consumers
            if (this.NormalModeCopy != null)
            {
                // The same lock-then-null pattern as the target, so consumers locking the copy
                // provider do not use it while it shuts down.
                lock (this.NormalModeCopy)
                {
                    this.NormalModeCopy.Shutdown();
                    this.NormalModeCopy = null;
                }
            }
        }

        /// <summary>
        /// INeurayRenderTarget
        /// </summary>
        /// <returns>Number of buffers</returns>
        public int GetBufferCount()
        {
            // This throws NullReferenceException when no target exists, e.g. before
            // InitializeTargets or after Shutdown.
            return this.NormalModeTarget.GetBufferCount();
        }

        /// <summary>
        /// INeurayRenderTarget
        /// </summary>
        /// <returns>Number of layers</returns>
        public int GetLayerCount(int bufferIndex)
        {
            return this.NormalModeTarget.GetLayerCount(bufferIndex);
        }

        /// <summary>
        /// INeurayRenderTarget
        /// </summary>
        /// <returns>The texture asset usage at the specified buffer and layer</returns>
        public NeurayRenderTargetTextureAssetUsage GetTextureAsset(int bufferIndex, int layerIndex)
        {
            // Get new data
            int newBufferCount = this.GetBufferCount();
            int newLayerCount = this.GetLayerCount(bufferIndex);

            // Create missing dimensions
            while (this.TargetTextures.Count < newBufferCount)
            {
                this.TargetTextures.Add(new List<NeurayRenderTargetTextureAssetUsage>());
            }

            while (this.TargetTextures[bufferIndex].Count < newLayerCount)
            {
                // The new usage gets the list count before the add as its layer index, so each
                // entry's index always matches its position, 0 to layer count minus 1.
                this.TargetTextures[bufferIndex].Add(new NeurayRenderTargetTextureAssetUsage(this.NormalModeCopy, bufferIndex, this.TargetTextures[bufferIndex].Count));
            }

            // Remove extra dimensions
            while (this.TargetTextures.Count > newBufferCount)
            {
                // Each layer usage of a dropped buffer is disposed before its list is removed, so
                // no usage is left undisposed.
                foreach (var curRenderTargetAssetUsage in this.TargetTextures[this.TargetTextures.Count - 1])
                {
                    curRenderTargetAssetUsage.Dispose();
                }

                this.TargetTextures.RemoveAt(this.TargetTextures.Count - 1);
            }

            while (this.TargetTextures[bufferIndex].Count > newLayerCount)
            {
                this.TargetTextures[bufferIndex][this.TargetTextures[bufferIndex].Count - 1].Dispose();
                this.TargetTextures[bufferIndex].RemoveAt(this.TargetTextures[bufferIndex].Count - 1);
            }

            // Sanity check
            if (bufferIndex < 0 || bufferIndex >= newBufferCount)
            {
                // An out-of-range request returns null rather than throwing. By this point the
                // cached lists already match the target's current shape.
                return null;
            }

            if (layerIndex < 0 || layerIndex >= newLayerCount)
            {
                return null;
            }

            // Set target frame
            this.TargetTextures[bufferIndex][layerIndex].SetTargetFrameCount();

            // Return texture asset usage
            return this.TargetTextures[bufferIndex][layerIndex];
        }

        /// <summary>
        /// Gets the right size for the target
        /// </summary>
        private Int2 GetNormalModeSize()
        {
            Int2 size = new Int2(this.resolutionSettings.Resolution.X, this.resolutionSettings.Resolution.Y);

            // SplitHorizontal halves only the height, using integer division. For example,
            // 1920x1080 gives 1920x540, and 1920x1081 also gives 1920x540. Other stereo modes keep
            // the full resolution.
            if (this.animationCurrents.CurrentCamera != null && this.animationCurrents.CurrentCamera.StereoMode == CameraStereoTypes.StereoTwoUp)
            {
                // This split rendering is used for VR headsets.
                size.Y /= 2;
            }

            return size;
        }

        /// <summary>
        /// Recreate render targets so they match the dimensions in resolutionSettings. No-op if not yet initialized.
        /// </summary>
        private void UpdateSizes()
        {
            // Update the render target sizes if it is already loaded.
            if (this.NormalModeTarget != null)
            {
                // This uses the same lock as Shutdown, so a resize cannot overlap disposal of the
                // same target.
                lock (this.NormalModeTarget)
                {
                    Int2 normalModeSize = this.GetNormalModeSize();
                    this.NormalModeTarget.SetSize(normalModeSize.X, normalModeSize.Y);
                }
            }

            // Set the state as initialized.
            this.IsInitialized = true;

            // Broadcast that we have changed our reported size
            this.PropertyChanged.RaisePropertyChanged(this, "CurrentSize");
            // Pixel dimensions are derived from the target size, so both events are raised
            // together.
            this.PropertyChanged.RaisePropertyChanged(this, "CurrentPixelDimensions");
        }

        /// <summary>
        /// To be called when the pixel scale changes, updates current target accordingly.
        /// </summary>
        private void UpdatePixelScale()
        {
            if (this.NormalModeTarget != null)
            {
                lock (this.NormalModeTarget)
                {
                    // PixelScale is a divisor. A 1920x1080 target with PixelScale 2 reports
                    // CurrentPixelDimensions of 960x540.
                    this.NormalModeTarget.SetDescaling(this.PixelScale);
                }
            }

            // This is raised even without a target, so listeners still see the new scale in
            // CurrentPixelDimensions.
            PropertyChangedEventHandlerExtensions.RaisePropertyChanged(this.PropertyChanged, this, "CurrentPixelDimensions");
        }

        #endregion

        /// <summary>
        /// IViewportInformation
        /// Sets iteration bounds for the renderer.
        /// </summary>
        /// <param name="min">Region minimum</param>
        /// <param name="max">Region maximum</param>
        public void SetTileBounds(Int2 min, Int2 max)
        {
            // Both bounds are stored before either event is raised, so listeners never see a new
            // minimum paired with an old maximum.
            this.tileBoundMin = min;
            this.tileBoundMax = max;
            this.PropertyChanged.RaisePropertyChanged(this, "TileBoundMax");
            this.PropertyChanged.RaisePropertyChanged(this, "TileBoundMin");
        }
    }
}
