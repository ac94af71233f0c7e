#region

using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Physics;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Project.Base;

#endregion // Using

namespace Daldarix.Common.Project.Nodes
{
    /// <summary>
    /// The basic model instance type.
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public class ModelInstanceNode : PositionableNode
    {
        #region Fields

        /// <summary>
        /// Reported by GetAllReferencedNodes even while empty, and rewritten by ChangeGuidReference
        /// like any other reference.
        /// </summary>
        private Guid _modelVariantGuid = Guid.Empty;
        /// <summary>
        /// Kept in this private field, separate from the inherited ParentTransformGuid property;
        /// the reference methods and CopyAttributesTo read and write only this field.
        /// </summary>
        private Guid _parentTransformGuid = Guid.Empty;
        #endregion // Fields

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelInstanceNode" /> class.
        /// </summary>
        public ModelInstanceNode()
        {
            // Model instances accept move, rotate and scale by default; PositionableNode leaves
            // these flags false.
            IsMovable = true;
            IsRotatable = true;
            IsScalable = true;
            GroundShadowScale = new Float2(1.0f, 1.0f);
            GroundShadowIntensity = 1.0f;
            // A ground shadow quality of -1 is the default here; any meaning of it lies with the
            // code that reads this value.
            GroundShadowQuality = -1;
            ModelDrawState = new ModelDrawState();
            // A null-object physics instance, so callers need no null check before cloning or
            // reading physics.
            UserPhysics = new NullUserPhysics();
            // The list starts empty, never null, so CopyAttributesTo and the reference methods can
            // iterate it at once.
            AnimationNodeGuidList = new GuidList();
            Opacity = 1.0f;

            // By default this instance will orient the car, after that it is up to the user.
            DefaultPhysSimStateCarPos = Matrix34.Identity;
        }

        #endregion // Constructor(s)

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether this instance is turntable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is turntable; otherwise, <c>false</c>.
        /// </value>
        public bool IsTurntable
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the turntable parent guid.
        /// </summary>
        /// <value>
        /// The turntable parent guid.
        /// </value>
        public Guid? TurntableParentGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        [Animatable(Visualize = true)]
        public Matrix34 Position
        {
            // This property hides PositionableNode.Position, so code typed as the base reads a
            // different value from code typed as this class.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the default physics sim state for the entire car.
        /// </summary>
        public Matrix34 DefaultPhysSimStateCarPos
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [local lighting and reflection].
        /// </summary>
        public bool LocalLightingAndReflection
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [reflect in other models].
        /// </summary>
        public bool ReflectInOtherModels
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show in environment passes only].
        /// </summary>
        public bool ShowInEnvironmentPassesOnly
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the model draw state.
        /// </summary>
        public ModelDrawState ModelDrawState
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the animation node guid list.
        /// </summary>
        public GuidList AnimationNodeGuidList
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the ground shadow scale.
        /// </summary>
        public Float2 GroundShadowScale
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the intensity of the ground shadow.
        /// </summary>
        public float GroundShadowIntensity
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the quality of the ground shadow.
        /// </summary>
        public int GroundShadowQuality
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the user physics.
        /// </summary>
        public UserPhysics UserPhysics
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the import settings for the model instance.
        /// </summary>
        public ImportSettingsDataModel ImportSettings
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the opacity.
        /// </summary>
        public float Opacity
        {
            get;
            set;
        }
        #endregion // Public Properties


        #region Methods

        /// <summary>
        /// Copies the attributes to another specified model instance.
        /// </summary>
        /// <param name="destination">The destination model instance.</param>
        public void CopyAttributesTo(ModelInstanceNode destination)
        {
            // Some paired ModelInstance may not have been exported.
            destination.Guid = Guid;
            // Every assignment dereferences destination, so a null target throws before anything is
            // copied.
            destination.Name = Name;
            destination.Active = Active;
            destination.Opacity = Opacity;
            destination.Position = Position;
            destination.MeshOffset = MeshOffset;
            destination.LocalLightingAndReflection = LocalLightingAndReflection;
            destination.ReflectInOtherModels = ReflectInOtherModels;
            destination.ShowInEnvironmentPassesOnly = ShowInEnvironmentPassesOnly;

            if (ModelDrawState != null)
            {
                // A cloned draw state keeps the copy from sharing mutable state with the source.
                // If the source has none, the target keeps its own draw state.
                destination.ModelDrawState = ModelDrawState.Clone() as ModelDrawState;
            }

            destination.InstantaneousRotation = InstantaneousRotation;
            destination.InstantaneousVelocity = InstantaneousVelocity;
            destination.GroundShadowScale = GroundShadowScale;
            destination.GroundShadowIntensity = GroundShadowIntensity;
            destination.GroundShadowQuality = GroundShadowQuality;
            // The target list is cleared first so the copy matches the source exactly, with no
            // leftover entries from the target.
            destination.AnimationNodeGuidList.Clear();

            foreach (Guid animNodeGuid in AnimationNodeGuidList)
            {
                destination.AnimationNodeGuidList.Add(animNodeGuid);
            }

            // copy turntable info...Necessary for partner matching...
            destination.IsTurntable = IsTurntable;
            destination.TurntableParentGuid = TurntableParentGuid;

            // coped nodes should inherite the original value of the parent node.
            destination.ParentTransformType = ParentTransformType;
            // Copies the private field, not the inherited property, so the copy keeps the same
            // reference that GetAllReferencedNodes reports.
            destination._parentTransformGuid = _parentTransformGuid;

            // copy user physics info
            if (UserPhysics != null)
            {
                // Cloned rather than shared. A null source leaves the target's existing physics in
                // place.
                destination.UserPhysics = (UserPhysics)UserPhysics.Clone();
            }
        }

        #endregion // Methods


        #region Implementation of IRelationalNode

        /// <summary>
        /// Gets all the referenced nodes.
        /// </summary>
        /// <returns>A list of node Guids that are referenced.</returns>
        public override IList<Guid> GetAllReferencedNodes()
        {
            List<Guid> referencedNodes = new List<Guid>();

            referencedNodes.Add(_modelVariantGuid);
            // Unlike the model variant guid, an empty parent transform guid is left out of the
            // result.
            if (_parentTransformGuid != Guid.Empty)
            {
                referencedNodes.Add(_parentTransformGuid);
            }

            // Duplicate animation guids stay duplicated in the result, because entries are added
            // one for one.
            referencedNodes.AddRange(AnimationNodeGuidList);

            return referencedNodes;
        }

        /// <summary>
        /// Changes a guid for a referenced node guid.
        /// </summary>
        /// <param name="oldGuid">The original referenced guid.</param>
        /// <param name="newGuid">The guid to replace the original.</param>
        public override void ChangeGuidReference(Guid oldGuid, Guid newGuid)
        {
            if (_modelVariantGuid == oldGuid)
            {
                _modelVariantGuid = newGuid;
            }

            if(_parentTransformGuid == oldGuid)
            {
                _parentTransformGuid = newGuid;
            }

            // Only the first matching animation entry is replaced, because the method returns
            // there. Later duplicates keep the old guid.
            for (int i = 0; i < AnimationNodeGuidList.Count; ++i)
            {
                if (AnimationNodeGuidList[i] == oldGuid)
                {
                    AnimationNodeGuidList[i] = newGuid;
                    return;
                }
            }
        }

        #endregion
    }
}
