/*
 * Records, as Guids, which node is current in each role of a project: world, model set, camera,
 * scene, light set, background, background and foreground plates, animation set, animation,
 * physics path and configuration. Because these are Guids rather than node references, the
 * selection can be saved as XML and restored later. CopyFromProjectCurrents turns live node
 * references into Guids, and FetchCurrents turns Guids back into nodes by looking each one up
 * through an IGetNode and casting it to the expected type. A Version number defaults to
 * kCurrentVersion and is stored with the rest.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using Daldarix.Common.Project.Currents;
using Daldarix.Common.Project.Nodes;

namespace Daldarix.Common.Project.Project
{
    [Obfuscation(Exclude = true)]
    public class ProjectCurrentsStorage : IProjectCurrentsStorage, ICloneable
    {
        #region IProjectCurrentsStorage Members

        /// <summary>
        /// Each role has a public get and set, which is what XmlSerializer needs to write and read
        /// it as an element.
        /// </summary>
        public Guid World
        {
            get { return this.world; }
            set { this.world = value; }
        }

        public Guid ModelSet
        {
            get { return this.modelSet; }
            set { this.modelSet = value; }
        }

        public Guid Camera
        {
            get { return this.camera; }
            set { this.camera = value; }
        }

        public Guid Scene
        {
            get { return this.scene; }
            set { this.scene = value; }
        }

        public Guid LightSet
        {
            get { return this.lightSet; }
            set { this.lightSet = value; }
        }

        public Guid Background
        {
            get { return this.background; }
            set { this.background = value; }
        }

        public Guid BackgroundPlate
        {
            get { return this.backgroundPlate; }
            set { this.backgroundPlate = value; }
        }

        public Guid ForegroundPlate
        {
            get { return this.foregroundPlate; }
            set { this.foregroundPlate = value; }
        }

        public Guid AnimationSet
        {
            get { return this.animationSet; }
            set { this.animationSet = value; }
        }

        public Guid Animation
        {
            get { return this.animation; }
            set { this.animation = value; }
        }

        public Guid PhysicsPath
        {
            get { return this.physicsPath; }
            set { this.physicsPath = value; }
        }

        public Guid Configuration
        {
            get { return this.configuration; }
            set { this.configuration = value; }
        }

        #endregion IProjectCurrentsStorage Members

        /// <summary>
        /// The version stamped on new instances. When a loaded file has no Version element, the
        /// field keeps this value rather than becoming zero.
        /// </summary>
        public const float kCurrentVersion = 2011.0f;

        public float Version
        {
            get { return this.version; }

            set { this.version = value; }
        }

        /// <summary>
        /// Each role becomes the Guid of the current node, or Guid.Empty when no node is current;
        /// for example, a project with no background plate stores Guid.Empty in BackgroundPlate.
        /// projectCurrents must not be null.
        /// </summary>
        public void CopyFromProjectCurrents(ISimpleCurrents projectCurrents)
        {
            this.world = projectCurrents.CurrentWorldNode == null ? Guid.Empty : projectCurrents.CurrentWorldNode.Guid;
            this.modelSet = projectCurrents.CurrentModelSetNode == null ? Guid.Empty : projectCurrents.CurrentModelSetNode.Guid;
            this.camera = projectCurrents.CurrentCameraNode == null ? Guid.Empty : projectCurrents.CurrentCameraNode.Guid;
            this.scene = projectCurrents.CurrentSceneNode == null ? Guid.Empty : projectCurrents.CurrentSceneNode.Guid;
            this.lightSet = projectCurrents.CurrentLightSetNode == null ? Guid.Empty : projectCurrents.CurrentLightSetNode.Guid;
            this.background = projectCurrents.CurrentBackgroundNode == null ? Guid.Empty : projectCurrents.CurrentBackgroundNode.Guid;
            this.backgroundPlate = projectCurrents.CurrentBackgroundPlateNode == null ? Guid.Empty : projectCurrents.CurrentBackgroundPlateNode.Guid;
            this.foregroundPlate = projectCurrents.CurrentForegroundPlateNode == null ? Guid.Empty : projectCurrents.CurrentForegroundPlateNode.Guid;
            this.animationSet = projectCurrents.CurrentAnimationSetNode == null ? Guid.Empty : projectCurrents.CurrentAnimationSetNode.Guid;
            this.animation = projectCurrents.CurrentAnimationNode == null ? Guid.Empty : projectCurrents.CurrentAnimationNode.Guid;
            this.configuration = projectCurrents.CurrentConfigurationNode == null ? Guid.Empty : projectCurrents.CurrentConfigurationNode.Guid;
        }

        /// <summary>
        /// Builds a new SimpleCurrents from the stored Guids. A role ends up null when its Guid is
        /// not found or when the node found has a different type, since the as cast then yields
        /// null. Whether Guid.Empty finds a node depends on the IGetNode passed in.
        /// </summary>
        public ISimpleCurrents FetchCurrents(IGetNode getNode)
        {
            SimpleCurrents currents = new SimpleCurrents();
            currents.CurrentWorldNode = getNode.GetNode(this.world) as WorldNode;
            currents.CurrentModelSetNode = getNode.GetNode(this.modelSet) as ModelSetNode;
            currents.CurrentCameraNode = getNode.GetNode(this.camera) as CameraNode;
            currents.CurrentSceneNode = getNode.GetNode(this.scene) as SceneNode;
            currents.CurrentLightSetNode = getNode.GetNode(this.lightSet) as LightSetNode;
            currents.CurrentBackgroundNode = getNode.GetNode(this.background) as BackgroundNode;
            currents.CurrentBackgroundPlateNode = getNode.GetNode(this.backgroundPlate) as BackgroundPlateNode;
            currents.CurrentForegroundPlateNode = getNode.GetNode(this.foregroundPlate) as ForegroundPlateNode;
            currents.CurrentAnimationSetNode = getNode.GetNode(this.animationSet) as AnimationSetNode;
            currents.CurrentAnimationNode = getNode.GetNode(this.animation) as AnimationNode;
            currents.CurrentConfigurationNode = getNode.GetNode(this.configuration) as ConfigurationNode;
            return currents;
        }

        /// <summary>
        /// MemberwiseClone gives a fully independent copy, because every field is a value type: one
        /// float and Guids.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #region Attributes

        /// <summary>
        /// This initializer runs before XmlSerializer assigns properties, so the value read from a
        /// file replaces it.
        /// </summary>
        private float version = kCurrentVersion;
        private Guid world;
        private Guid modelSet;
        private Guid camera;
        private Guid scene;
        private Guid lightSet;
        private Guid background;
        private Guid backgroundPlate;
        private Guid foregroundPlate;
        private Guid animationSet;
        private Guid animation;
        private Guid physicsPath;
        private Guid configuration;

        #endregion Attributes
    }
}
