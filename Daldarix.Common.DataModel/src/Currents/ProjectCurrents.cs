/*
 * Tracks which world, scene, camera, light set, animation and other data-model nodes are the
 * current selection of a loaded project, and raises CurrentsChanged and PropertyChanged whenever a
 * slot is replaced by a different instance. MakeCurrent routes a node to the matching slot by its
 * interface type. GuaranteeReachability drops selections that can no longer be found under their
 * parents, and UpdateCurrents fills each empty slot with the first candidate from its parent.
 * Public methods that touch state check they run on the owning dispatcher thread, while project
 * initialize and shutdown events from other threads are re-posted onto it.
 */
namespace Daldarix.Common.DataModel.Currents
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Threading;
    using Daldarix.Common.Base.General;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.DataModel.DataProvider;
    using Daldarix.Common.DataModel.Manage;
    using Microsoft.Practices.ObjectBuilder;

    [System.Reflection.Obfuscation(Exclude = true)]
    public class ProjectCurrents : DispatcherObject, IProjectCurrents, IWriteableCurrents, ISimpleCurrents, IBuilderAware, INotifyPropertyChanged
    {
        /// <summary>
        /// Source of the Initialized and ShuttingDown events; subscribed in OnBuiltUp and
        /// unsubscribed in OnTearingDown.
        /// </summary>
        private readonly IProjectDocument projectDocument;
        /// <summary>
        /// Supplies the Project whose Worlds and Configurations are the roots for reachability
        /// checks and default selections.
        /// </summary>
        private readonly IDataProvider dataProvider;

        /// <summary>
        /// Any slot may be null, and the slots form a tree. The world holds the model set, camera,
        /// scene and animation set. The scene holds the light set, background and both plates, and
        /// the animation set holds the animation.
        /// </summary>
        private IWorldDataModel currentWorld;
        private IModelSetDataModel currentModelSet;
        private ICameraDataModel currentCamera;
        private ISceneDataModel currentScene;
        private ILightSetDataModel currentLightSet;
        private IBackgroundDataModel currentBackground;
        private IForegroundPlateDataModel currentForegroundPlate;
        private IBackgroundPlateDataModel currentBackgroundPlate;
        private IAnimationSetDataModel currentAnimationSet;
        private IAnimationDataModel currentAnimation;
        private IConfigurationDataModel currentConfiguration;

        /// <summary>
        /// Raised before PropertyChanged for each slot change, carrying the property name;
        /// ProjectUnloading removes all its subscribers.
        /// </summary>
        public event EventHandler<CurrentsChangedEventArgs> CurrentsChanged;

        public ProjectCurrents(IProjectDocument projectDocument, IDataProvider dataProvider)
        {
            this.projectDocument = projectDocument;
            this.dataProvider = dataProvider;
        }

        #region IProjectCurrents

        public IWorldDataModel CurrentWorld
        {
            get { return this.currentWorld; }
            set
            {
                // Compared by reference, so assigning the same instance, or null over null, raises
                // nothing, while a distinct but equal instance still counts as a change.
                if (!ReferenceEquals(this.currentWorld, value))
                {
                    this.currentWorld = value;
                    this.OnCurrentsChanged("CurrentWorld");
                }
            }
        }

        public IModelSetDataModel CurrentModelSet
        {
            get { return this.currentModelSet; }
            set
            {
                if (!ReferenceEquals(this.currentModelSet, value))
                {
                    this.currentModelSet = value;
                    this.OnCurrentsChanged("CurrentModelSet");
                }
            }
        }

        public ICameraDataModel CurrentCamera
        {
            get { return this.currentCamera; }
            set
            {
                if (!ReferenceEquals(this.currentCamera, value))
                {
                    this.currentCamera = value;
                    this.OnCurrentsChanged("CurrentCamera");
                }
            }
        }

        public ISceneDataModel CurrentScene
        {
            get { return this.currentScene; }
            set
            {
                if (!ReferenceEquals(this.currentScene, value))
                {
                    this.currentScene = value;
                    this.OnCurrentsChanged("CurrentScene");
                }
            }
        }

        public ILightSetDataModel CurrentLightSet
        {
            get { return this.currentLightSet; }
            set
            {
                if (!ReferenceEquals(this.currentLightSet, value))
                {
                    this.currentLightSet = value;
                    this.OnCurrentsChanged("CurrentLightSet");
                }
            }
        }

        public IBackgroundDataModel CurrentBackground
        {
            get { return this.currentBackground; }
            set
            {
                if (!ReferenceEquals(this.currentBackground, value))
                {
                    this.currentBackground = value;
                    this.OnCurrentsChanged("CurrentBackground");
                }
            }
        }

        public IForegroundPlateDataModel CurrentForegroundPlate
        {
            get { return this.currentForegroundPlate; }
            set
            {
                if (!ReferenceEquals(this.currentForegroundPlate, value))
                {
                    this.currentForegroundPlate = value;
                    this.OnCurrentsChanged("CurrentForegroundPlate");
                }
            }
        }

        public IBackgroundPlateDataModel CurrentBackgroundPlate
        {
            get { return this.currentBackgroundPlate; }
            set
            {
                if (!ReferenceEquals(this.currentBackgroundPlate, value))
                {
                    this.currentBackgroundPlate = value;
                    this.OnCurrentsChanged("CurrentBackgroundPlate");
                }
            }
        }
        public IAnimationSetDataModel CurrentAnimationSet
        {
            get { return this.currentAnimationSet; }
            set
            {
                if (!ReferenceEquals(this.currentAnimationSet, value))
                {
                    this.currentAnimationSet = value;
                    this.OnCurrentsChanged("CurrentAnimationSet");
                }
            }
        }


        public IAnimationDataModel CurrentAnimation
        {
            get { return this.currentAnimation; }
            set
            {
                if (!ReferenceEquals(this.currentAnimation, value))
                {
                    this.currentAnimation = value;
                    this.OnCurrentsChanged("CurrentAnimation");
                }
            }
        }

        public IConfigurationDataModel CurrentConfiguration
        {
            get { return this.currentConfiguration; }
            set
            {
                if (!ReferenceEquals(this.currentConfiguration, value))
                {
                    this.currentConfiguration = value; 
                    this.OnCurrentsChanged("CurrentConfiguration");
                }
            }
        }

        /// <summary>
        /// Assigns the node to the one slot whose interface it implements, testing in the order
        /// below; the first match wins, so a node implementing several of these interfaces only
        /// sets the earliest one. A null node, or a node of any other type, matches no branch and
        /// changes nothing. Other slots are left as they are, so a new scene is not checked against
        /// the current world here.
        /// </summary>
        public void MakeCurrent(IBaseDataModel baseNode)
        {
            // Throws when called off the dispatcher thread that owns this object; the check is
            // skipped when Dispatcher is null.
            this.Dispatcher?.VerifyAccess();

            if (baseNode is IWorldDataModel world)
            {
                this.CurrentWorld = world;
            }
            else if (baseNode is IModelSetDataModel modelSet)
            {
                this.CurrentModelSet = modelSet;
            }
            else if (baseNode is ICameraDataModel camera)
            {
                this.CurrentCamera = camera;
            }
            else if (baseNode is ISceneDataModel scene)
            {
                this.CurrentScene = scene;
            }
            else if (baseNode is ILightSetDataModel lightSet)
            {
                this.CurrentLightSet = lightSet;
            }
            else if (baseNode is IBackgroundDataModel background)
            {
                this.CurrentBackground = background;
            }
            else if (baseNode is IBackgroundPlateDataModel backgroundPlate)
            {
                // Background plate is tested before foreground plate, so a node implementing both
                // becomes the current background plate.
                this.CurrentBackgroundPlate = backgroundPlate;
            }
            else if (baseNode is IForegroundPlateDataModel foregroundPlate)
            {
                this.CurrentForegroundPlate = foregroundPlate;
            }
            else if (baseNode is IAnimationSetDataModel animationSet)
            {
                this.CurrentAnimationSet = animationSet;
            }
            else if (baseNode is IAnimationDataModel animation)
            {
                this.CurrentAnimation = animation;
            }
            else if (baseNode is IConfigurationDataModel configuration)
            {
                this.CurrentConfiguration = configuration;
            }
        }

        /// <summary>
        /// Clears each selection that can no longer be reached and then refills empty slots through
        /// UpdateCurrents. Parents are checked before their children, so clearing cascades. If the
        /// current world was removed from the project, it becomes null, which then clears model
        /// set, camera, scene and animation set. The null scene in turn clears light set,
        /// background and both plates, and each clear raises the change events.
        /// </summary>
        public void GuaranteeReachability()
        {
            this.Dispatcher?.VerifyAccess();


            // World and configuration are checked against the project's collections; every other
            // slot is checked only against its current parent slot.
            if (this.CurrentWorld != null && !this.dataProvider.Project.Worlds.Contains(this.CurrentWorld))
            {
                this.CurrentWorld = null;
            }

            if (this.CurrentModelSet != null)
            {
                if (this.CurrentWorld == null
                    || !this.CurrentWorld.ModelSets.Contains(this.CurrentModelSet))
                {
                    this.CurrentModelSet = null;
                }
            }

            if (this.CurrentCamera != null)
            {
                if (this.CurrentWorld == null
                    || !this.CurrentWorld.Cameras.Contains(this.CurrentCamera))
                {
                    this.CurrentCamera = null;
                }
            }

            if (this.CurrentScene != null)
            {
                if (this.CurrentWorld == null
                    || !this.CurrentWorld.Scenes.Contains(this.CurrentScene))
                {
                    this.CurrentScene = null;
                }
            }

            if (this.CurrentLightSet != null)
            {
                if (this.CurrentScene == null
                    || !this.CurrentScene.LightSets.Contains(this.CurrentLightSet))
                {
                    this.CurrentLightSet = null;
                }
            }

            if (this.CurrentBackground != null)
            {
                if (this.CurrentScene == null
                    || !this.CurrentScene.Backgrounds.Contains(this.CurrentBackground))
                {
                    this.CurrentBackground = null;
                }
            }

            if (this.CurrentBackgroundPlate != null)
            {
                if (this.CurrentScene == null
                    || !this.CurrentScene.BackgroundPlates.Contains(this.CurrentBackgroundPlate))
                {
                    this.CurrentBackgroundPlate = null;
                }
            }

            if (this.CurrentForegroundPlate != null)
            {
                if (this.CurrentScene == null
                    || !this.CurrentScene.ForegroundPlates.Contains(this.CurrentForegroundPlate))
                {
                    this.CurrentForegroundPlate = null;
                }
            }

            if (this.CurrentAnimationSet != null)
            {
                if (this.CurrentWorld == null
                    || !this.CurrentWorld.AnimationSets.Contains(this.CurrentAnimationSet))
                {
                    this.CurrentAnimationSet = null;
                }
            }

            if (this.CurrentAnimation != null)
            {
                // The animation is tested with CanReach on the set rather than a direct Contains,
                // and only after the set itself has been validated above.
                if (this.CurrentAnimationSet == null
                    || !CurrentAnimationSet.CanReach(this.CurrentAnimation))
                {
                    this.CurrentAnimation = null;
                }
            }

            // Configuration does not depend on the world, so it survives a world change as long as
            // the project still lists it.
            if (this.CurrentConfiguration != null && !this.dataProvider.Project.Configurations.Contains(this.CurrentConfiguration))
            {
                this.CurrentConfiguration = null;
            }

            // Refilling afterwards gives slots cleared above the first available item from their
            // possibly new parent.
            this.UpdateCurrents();
        }

        /// <summary>
        /// Fills only the slots that are null, leaving existing selections untouched. Parents are
        /// filled before the children that read them: world first, then scene before its light set,
        /// background and plates, and animation set before animation. For example, with worlds W1
        /// and W2 and nothing selected, W1 becomes current and its first scene, model set, camera
        /// and animation set follow. If W1 has no scenes, the scene and all scene children stay
        /// null.
        /// </summary>
        public void UpdateCurrents()
        {
            this.Dispatcher?.VerifyAccess();

            if (this.CurrentWorld == null)
            {
                // A null Project leaves the world null, and every later step then yields null
                // through the null-conditional access.
                this.CurrentWorld = this.dataProvider.Project?.Worlds.FirstOrDefault();
            }

            if (this.CurrentScene == null)
            {
                this.CurrentScene = this.CurrentWorld?.Scenes.FirstOrDefault();
            }

            if (this.CurrentLightSet == null)
            {
                this.CurrentLightSet = this.CurrentScene?.LightSets.FirstOrDefault();
            }

            if (this.CurrentModelSet == null)
            {
                this.CurrentModelSet = this.CurrentWorld?.ModelSets.FirstOrDefault();
            }

            if (this.CurrentBackground == null)
            {
                this.CurrentBackground = this.CurrentScene?.Backgrounds.FirstOrDefault();
            }

            if (this.CurrentBackgroundPlate == null)
            {
                this.CurrentBackgroundPlate = this.CurrentScene?.BackgroundPlates.FirstOrDefault();
            }

            if (this.CurrentForegroundPlate == null)
            {
                this.CurrentForegroundPlate = this.CurrentScene?.ForegroundPlates.FirstOrDefault();
            }

            if (this.CurrentCamera == null)
            {
                this.CurrentCamera = this.CurrentWorld?.Cameras.FirstOrDefault();
            }

            if (this.CurrentAnimationSet == null)
            {
                this.CurrentAnimationSet = this.CurrentWorld?.AnimationSets.FirstOrDefault();
            }

            if (this.CurrentAnimation == null)
            {
                // Picks the first entry of the set's recursive animation listing.
                this.CurrentAnimation = this.CurrentAnimationSet?.GetAllAnimationsRecursive().FirstOrDefault();
            }
        }

        #endregion

        /// <summary>
        /// Raises CurrentsChanged first and then PropertyChanged with the same property name, so
        /// both kinds of listener see every slot change.
        /// </summary>
        private void OnCurrentsChanged(string propertyName)
        {
            this.CurrentsChanged?.Invoke(this, new CurrentsChangedEventArgs(propertyName));
            this.PropertyChanged.RaisePropertyChanged(this, propertyName);
        }

        private void ProjectInitialized(object sender, EventArgs e)
        {
            // The project may raise this on another thread. The handler re-posts itself to the
            // dispatcher asynchronously and returns, so the update runs later on the owning thread
            // and the raiser does not wait for it.
            if (!this.CheckAccess())
            {
                // Marshal onto the UI thread
                this.Dispatcher.BeginInvoke(new EventHandler<EventArgs>(this.ProjectInitialized), sender, e);
                return;
            }
            this.UpdateCurrents();
        }

        private void ProjectUnloading(object sender, EventArgs e)
        {
            if (!this.CheckAccess())
            {
                // Same marshalling as ProjectInitialized: the clearing below always runs on the
                // owning thread.
                this.Dispatcher.BeginInvoke(new EventHandler<EventArgs>(this.ProjectUnloading), sender, e);
                return;
            }

            // Subscribers are dropped before clearing, so the resets below raise only
            // PropertyChanged. CurrentsChanged listeners are not told about the emptied slots and
            // must subscribe again to hear later changes.
            this.CurrentsChanged = null;
            this.Clear();
        }

        /// <summary>
        /// Sets every slot to null; each slot that held a value raises PropertyChanged.
        /// </summary>
        private void Clear()
        {
            this.Dispatcher?.VerifyAccess();

            this.CurrentConfiguration = null;
            this.CurrentWorld = null;
            this.CurrentScene = null;
            this.CurrentLightSet = null;
            this.CurrentModelSet = null;
            this.CurrentBackground = null;
            this.CurrentBackgroundPlate = null;
            this.CurrentForegroundPlate = null;
            this.CurrentCamera = null;
            this.CurrentAnimationSet = null;
            this.CurrentAnimation = null;
        }

        #region IBuilderAware

        /// <summary>
        /// Called by the object builder after construction. It subscribes to the project lifecycle
        /// and picks initial selections right away from whatever project the data provider already
        /// holds.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            this.projectDocument.Initialized += this.ProjectInitialized;
            this.projectDocument.ShuttingDown += this.ProjectUnloading;

            this.UpdateCurrents();
        }

        /// <summary>
        /// Detaches the handlers attached in OnBuiltUp so the project document no longer calls into
        /// this instance.
        /// </summary>
        public void OnTearingDown()
        {
            this.projectDocument.Initialized -= this.ProjectInitialized;
            this.projectDocument.ShuttingDown -= this.ProjectUnloading;
        }

        #endregion
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

    }
}
