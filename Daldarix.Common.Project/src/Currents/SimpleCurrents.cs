namespace Daldarix.Common.Project.Currents
{
    using Daldarix.Common.Project.Nodes;
    using Daldarix.Common.Project.Project;

    /// <summary>
    /// Simple ISimpleCurrents implementation.
    /// </summary>
    public class SimpleCurrents : ISimpleCurrents
    {
        #region Private Member(s)

        /// <summary>
        /// Plain holder for the current selections. The setters do no validation or notification,
        /// and any field may be null.
        /// </summary>
        private WorldNode currentWorldNode;
        private ModelSetNode currentModelSetNode;
        private CameraNode currentCameraNode;
        private SceneNode currentSceneNode;
        private LightSetNode currentLightSetNode;
        private BackgroundNode currentBackgroundNode;
        private ForegroundPlateNode currentForegroundPlateNode;
        private BackgroundPlateNode currentBackgroundPlateNode;
        private AnimationSetNode currentAnimationSetNode;
        private AnimationNode currentAnimationNode;
        private ConfigurationNode currentConfigurationNode;
        #endregion Private Member(s)

        #region Implementation of ISimpleCurrents

        /// <summary>
        /// Gets or sets the current world node.
        /// </summary>
        /// <value>
        /// The current world.
        /// </value>
        public WorldNode CurrentWorldNode
        {
            get
            {
                return this.currentWorldNode;
            }
            set
            {
                // Assigning does not change any related current node, such as the scene or model
                // set.
                this.currentWorldNode = value;
            }
        }

        /// <summary>
        /// Gets or sets the current model set node.
        /// </summary>
        /// <value>
        /// The current visual set.
        /// </value>
        public ModelSetNode CurrentModelSetNode
        {
            get
            {
                return this.currentModelSetNode;
            }
            set
            {
                // Stored as given. Keeping it consistent with the current world is up to the
                // caller.
                this.currentModelSetNode = value;
            }
        }

        /// <summary>
        /// Gets or sets the current camera node.
        /// </summary>
        public CameraNode CurrentCameraNode
        {
            get
            {
                return this.currentCameraNode;
            }
            set
            {
                // Stored as given, with null allowed.
                this.currentCameraNode = value;
            }
        }

        /// <summary>
        /// Gets or sets the current scene node.
        /// </summary>
        /// <value>
        /// The current scene node.
        /// </value>
        public SceneNode CurrentSceneNode
        {
            get
            {
                return this.currentSceneNode;
            }
            set
            {
                // Stored as given, with null allowed.
                this.currentSceneNode = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the current LightSetNode node.
        /// </summary>
        public LightSetNode CurrentLightSetNode
        {
            get
            {
                return this.currentLightSetNode;
            }
            set
            {
                this.currentLightSetNode = value;
            }
        }

        /// <summary>
        /// Gets or sets the current background node.
        /// </summary>
        /// <value>
        /// The current background node.
        /// </value>
        public BackgroundNode CurrentBackgroundNode
        {
            get
            {
                return this.currentBackgroundNode;
            }
            set
            {
                this.currentBackgroundNode = value;
            }
        }

        /// <summary>
        /// Gets or sets the current foreground plate node.
        /// </summary>
        /// <value>
        /// The current foreground plate node.
        /// </value>
        public ForegroundPlateNode CurrentForegroundPlateNode
        {
            get
            {
                return this.currentForegroundPlateNode;
            }
            set
            {
                this.currentForegroundPlateNode = value;
            }
        }

        /// <summary>
        /// Gets or sets the current background plate node.
        /// </summary>
        /// <value>
        /// The current background plate node.
        /// </value>
        public BackgroundPlateNode CurrentBackgroundPlateNode
        {
            get
            {
                return this.currentBackgroundPlateNode;
            }
            set
            {
                this.currentBackgroundPlateNode = value;
            }
        }

        /// <summary>
        /// Gets or sets the current animation set node.
        /// </summary>
        /// <value>
        /// The current animation set.
        /// </value>
        public AnimationSetNode CurrentAnimationSetNode
        {
            get
            {
                return this.currentAnimationSetNode;
            }

            set
            {
                // Stored independently of CurrentAnimationNode. Changing the set does not clear
                // the current animation.
                this.currentAnimationSetNode = value;
            }
        }

        /// <summary>
        /// Gets or sets the current animation node.
        /// </summary>
        /// <value>
        /// The current animation.
        /// </value>
        public AnimationNode CurrentAnimationNode
        {
            get
            {
                return this.currentAnimationNode;
            }
            set
            {
                this.currentAnimationNode = value;
            }
        }

        /// <summary>
        /// Gets or sets the current configuration node.
        /// </summary>
        /// <value>
        /// The current configuration.
        /// </value>
        public ConfigurationNode CurrentConfigurationNode
        {
            get
            {
                return this.currentConfigurationNode;
            }

            set
            {
                // Stored as given, with null allowed.
                this.currentConfigurationNode = value;
            }
        }
        #endregion
    }
}
