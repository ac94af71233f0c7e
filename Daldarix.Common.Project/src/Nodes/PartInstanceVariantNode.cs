namespace Daldarix.Common.Project.Nodes
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using Daldarix.Common.Base.Collections;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Graphics.Physics;
    using Daldarix.Common.Project.Base;

    /// <summary>
    /// The basic inventory match model instance.
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public class PartInstanceVariantNode : BaseNode
    {
        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="PartInstanceVariantNode" /> class.
        /// </summary>
        public PartInstanceVariantNode()
        {
            // Part variants start visible, fully opaque and with no joint role. Their animation
            // list starts empty, not null.
            Visible = true;
            Opacity = 1.0f;
            JointType = JointTypes.None;
            AnimationNodeGuidList = new GuidList();
            // A null-object physics instance, so physics is never null after construction.
            UserPhysics = new NullUserPhysics();

            // If this node is a car part, then this indicates that the default sim state for the part is the identity.
            DefaultPhysSimStateCarPartPos = Matrix34.Identity;
        }

        #endregion Constructor(s)

        #region Public Properties

        /// <summary>
        /// Gets or sets the source inventory instance guid.
        /// </summary>
        /// <value>
        /// The inventory reference.
        /// </value>
        public Guid InventoryPartGuid { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is visible; otherwise, <c>false</c>.
        /// </value>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance casts ground shadows.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance casts ground shadows; otherwise, <c>false</c>.
        /// </value>
        public bool CastsGroundShadows { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show in environment passes only].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show in environment passes only]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowInEnvironmentPassesOnly { get; set; }

        /// <summary>
        /// Gets or sets the material guid.
        /// </summary>
        /// <value>
        /// The material guid.
        /// </value>
        public Guid MaterialGuid { get; set; }

        /// <summary>
        /// Gets or sets the type of the joint.
        /// </summary>
        /// <value>
        /// The type of the joint.
        /// </value>
        public JointTypes JointType { get; set; }

        /// <summary>
        /// Gets or sets the animation node guid list.
        /// </summary>
        /// <value>
        /// The animation node guid list.
        /// </value>
        public GuidList AnimationNodeGuidList { get; set; }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public Matrix34 Position { get; set; }

        /// <summary>
        /// Gets or sets the default physics sim state for this specific car part.
        /// </summary>
        /// <value>
        /// The default physics sim state car part pos.
        /// </value>
        public Matrix34 DefaultPhysSimStateCarPartPos { get; set; }

        /// <summary>
        /// Gets or sets the mesh offset.
        /// </summary>
        /// <value>
        /// The mesh offset.
        /// </value>
        public Matrix34 MeshOffset { get; set; }

        /// <summary>
        /// Gets or sets the parent transform guid.
        /// </summary>
        /// <value>
        /// The parent transform guid.
        /// </value>
        public Guid ParentTransformGuid { get; set; }

        /// <summary>
        /// Gets or sets the type of the parent transform.
        /// </summary>
        /// <value>
        /// The type of the parent transform.
        /// </value>
        public PositionableHierarchyType ParentTransformType { get; set; }

        /// <summary>
        /// Gets or sets the instantaneous velocity used for motion blur.
        /// </summary>
        /// <value>
        /// The instantaneous velocity.
        /// </value>
        public Float3 InstantaneousVelocity { get; set; }

        /// <summary>
        /// Gets or sets the instantaneous rotation used for motion blur.
        /// </summary>
        /// <value>
        /// The instantaneous rotation.
        /// </value>
        public Float3 InstantaneousRotation { get; set; }

        /// <summary>
        /// Gets or sets the corner rounding.
        /// </summary>
        /// <value>
        /// Indicates corner blending level.
        /// </value>
        public float CornerRounding { get; set; }

        /// <summary>
        /// Gets or sets the user physics.
        /// </summary>
        /// <value>
        /// The user physics.
        /// </value>
        public UserPhysics UserPhysics { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is locked.
        /// This inhibits changes to material and baked maps while locked.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is locked; otherwise, <c>false</c>.
        /// </value>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Gets or sets the baked map AO.
        /// </summary>
        /// <value>The baked map AO.</value>
        public Guid BakedMapAO { get; set; }

        /// <summary>
        /// Gets or sets the baked map SH1.
        /// </summary>
        /// <value>The baked map SH1.</value>
        public Guid BakedMapSH1 { get; set; }

        /// <summary>
        /// Gets or sets the baked map SH2.
        /// </summary>
        /// <value>The baked map SH2.</value>
        public Guid BakedMapSH2 { get; set; }

        /// <summary>
        /// Gets or sets the baked map SH3.
        /// </summary>
        /// <value>The baked map SH3.</value>
        public Guid BakedMapSH3 { get; set; }

        /// <summary>
        /// Gets or sets the baked map SH4.
        /// </summary>
        /// <value>The baked map SH4.</value>
        public Guid BakedMapSH4 { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [user manually applied material].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [user manually applied material]; otherwise, <c>false</c>.
        /// </value>
        public bool UserAppliedMaterial { get; set; }

        /// <summary>
        /// Gets or sets the opacity.
        /// </summary>
        /// <value>The opacity.</value>
        public float Opacity { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is shadow catcher.
        /// </summary>
        public bool IsShadowCatcher { get; set; }

        /// <summary>
        /// Gets or sets the shadow catcher intensity.
        /// </summary>
        public float ShadowCatcherIntensity { get; set; }

        /// <summary>
        /// Gets or sets the shadow catcher reflection.
        /// </summary>
        public float ShadowCatcherReflection { get; set; }

        /// <summary>
        /// Gets or sets the shadow catcher roughness.
        /// </summary>
        public float ShadowCatcherRoughness { get; set; }
        #endregion // Public Properties
        #region Implementation of IRelationalNode

        /// <summary>
        /// Gets all the referenced nodes.
        /// </summary>
        /// <returns>A list of node Guids that are referenced.</returns>
        public override IList<Guid> GetAllReferencedNodes()
        {
            // Every reference is reported, including Guid.Empty ones. A caller that resolves these
            // guids must tolerate empty entries.
            List<Guid> referencedNodes = new List<Guid>
            {
                InventoryPartGuid,
                MaterialGuid,
                ParentTransformGuid,
            };

            // Throws if AnimationNodeGuidList has been set to null after construction.
            referencedNodes.AddRange(AnimationNodeGuidList);

            // The baked maps count as references, so renaming or remapping a baked map guid must
            // also go through ChangeGuidReference.
            referencedNodes.Add(this.BakedMapAO);
            referencedNodes.Add(this.BakedMapSH1);
            referencedNodes.Add(this.BakedMapSH2);
            referencedNodes.Add(this.BakedMapSH3);
            referencedNodes.Add(this.BakedMapSH4);

            return referencedNodes;
        }

        /// <summary>
        /// Changes a guid for a referenced node guid.
        /// </summary>
        /// <param name="oldGuid">The original referenced guid.</param>
        /// <param name="newGuid">The guid to replace the original.</param>
        public override void ChangeGuidReference(Guid oldGuid, Guid newGuid)
        {
            // Each field is checked on its own. If one guid fills several roles, for example the
            // same guid as material and baked map, all of them are remapped.
            if (InventoryPartGuid == oldGuid)
            {
                InventoryPartGuid = newGuid;
            }

            if (MaterialGuid == oldGuid)
            {
                MaterialGuid = newGuid;
            }

            if (ParentTransformGuid == oldGuid)
            {
                ParentTransformGuid = newGuid;
            }

            // Unlike ModelInstanceNode, every matching animation entry is replaced here, not just
            // the first.
            for (int i = 0; i < AnimationNodeGuidList.Count; ++i)
            {
                if (AnimationNodeGuidList[i] == oldGuid) AnimationNodeGuidList[i] = newGuid;
            }

            if (BakedMapAO == oldGuid)
            {
                BakedMapAO = newGuid;
            }

            if (BakedMapSH1 == oldGuid)
            {
                BakedMapSH1 = newGuid;
            }

            if (BakedMapSH2 == oldGuid)
            {
                BakedMapSH2 = newGuid;
            }

            if (BakedMapSH3 == oldGuid)
            {
                BakedMapSH3 = newGuid;
            }

            if (BakedMapSH4 == oldGuid)
            {
                BakedMapSH4 = newGuid;
            }
        }

        #endregion
    }
}
