namespace Daldarix.Common.Project.Nodes
{
    using System;
    using System.Reflection;

    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Project.Base;

    /// <summary>
    /// The basic positionable node.
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public class PositionableNode : BaseNode, IPositionable
    {
        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="PositionableNode" /> class.
        /// </summary>
        public PositionableNode()
        {
            // Identity transforms mean a new node sits at the origin with no mesh offset until it
            // is placed.
            Position = Matrix34.Identity;
            MeshOffset = Matrix34.Identity;
            InstantaneousRotation = Float3.Origin;
            InstantaneousVelocity = Float3.Origin;
            // Defaults to following the parent's complete transform, with no parent set until
            // ParentTransformGuid is assigned.
            ParentTransformType = PositionableHierarchyType.CompleteTransform;
            ParentTransformGuid = Guid.Empty;
            // New nodes start enabled and unlocked. The move, rotate and scale flags are left
            // false; subclasses turn them on.
            IsEnabled = true;
            IsLocked = false;
        }

        #endregion Constructor(s)

        #region Public Properties

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public virtual Matrix34 Position { get; set; }

        /// <summary>
        /// Gets the mesh offset.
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
        /// <value>The type of the parent transform.</value>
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
        /// Gets or sets a value indicating whether this instance is movable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is movable; otherwise, <c>false</c>.
        /// </value>
        public bool IsMovable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is rotatable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is rotatable; otherwise, <c>false</c>.
        /// </value>
        public bool IsRotatable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is scalable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is scalable; otherwise, <c>false</c>.
        /// </value>
        public bool IsScalable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is being simulated.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is being simulated; otherwise, <c>false</c>.
        /// </value>
        public bool IsBeingSimulated { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is locked.
        /// This inhibits changes while locked.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is locked; otherwise, <c>false</c>.
        /// </value>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled { get; set; }
        #endregion Public Properties
    }
}
