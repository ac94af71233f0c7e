/*
 * Base data model for nodes placed in 3D space. It stores a transform, a mesh offset, a parent
 * link, motion vectors and movable, rotatable, scalable, simulated and locked flags. Every setter
 * stores the value and raises a change notification for its own name with no check for an
 * unchanged value, so assigning the same value still notifies. Defaults are identity matrices, a
 * complete parent transform, zero vectors and flags that are all false. LinkReferences yields the
 * parent, and subclasses such as CutPlaneDataModel extend it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(@Exclude = true)]
    public class PositionableDataModel : BaseDataModel, IPositionableDataModel
    {
        #region Properties

        /// <summary>
        /// Starts as the identity, so a new node has no translation or rotation.
        /// </summary>
        private Matrix34 position = Matrix34.Identity;
        /// <summary>
        /// The Position of this node in 3D space.
        /// </summary>
        public Matrix34 Position
        {
            get { return position; }
            set
            {
                position = value;
                RaiseThisPropertyChanged("Position");
            }
        }

        /// <summary>
        /// Also starts as the identity, meaning no offset.
        /// </summary>
        private Matrix34 meshOffset = Matrix34.Identity;
        /// <summary>
        /// The offset of ALL children of this node.
        /// </summary>
        public Matrix34 MeshOffset
        {
            get { return meshOffset; }
            set
            {
                meshOffset = value;
                RaiseThisPropertyChanged("MeshOffset");
            }
        }

        /// <summary>
        /// The setter only stores the reference; nothing on the parent's side is updated here.
        /// </summary>
        private IPositionableDataModel parent;
        /// <summary>
        /// The References of this nodes parent.
        /// </summary>
        public IPositionableDataModel Parent
        {
            get { return parent; }
            set
            {
                parent = value;
                RaiseThisPropertyChanged("Parent");
            }
        }

        /// <summary>
        /// Defaults to CompleteTransform; this class only stores and announces the value.
        /// </summary>
        private PositionableHierarchyType parentTransformType = PositionableHierarchyType.CompleteTransform;
        public PositionableHierarchyType ParentTransformType
        {
            get { return parentTransformType; }
            set
            {
                parentTransformType = value;
                RaiseThisPropertyChanged("ParentTransformType");
            }
        }

        /// <summary>
        /// Both motion vectors start at Float3.Origin and are plain stored values; nothing here
        /// derives them from changes to Position.
        /// </summary>
        private Float3 instantaneousVelocity = Float3.Origin;
        public Float3 InstantaneousVelocity
        {
            get { return instantaneousVelocity; }
            set
            {
                instantaneousVelocity = value;
                RaiseThisPropertyChanged("InstantaneousVelocity");
            }
        }

        private Float3 instantaneousRotation = Float3.Origin;
        public Float3 InstantaneousRotation
        {
            get { return instantaneousRotation; }
            set
            {
                instantaneousRotation = value;
                RaiseThisPropertyChanged("InstantaneousRotation");
            }
        }

        private bool isMovable = false;
        /// <summary>
        /// Determines if object is movable.
        /// </summary>
        public bool IsMovable
        {
            get { return isMovable; }
            set
            {
                isMovable = value;
                RaiseThisPropertyChanged("IsMovable");
            }
        }

        private bool isRotatable = false;
        /// <summary>
        /// Determines if object is rotatable.
        /// </summary>
        public bool IsRotatable
        {
            get { return isRotatable; }
            set
            {
                isRotatable = value;
                RaiseThisPropertyChanged("IsRotatable");
            }
        }

        private bool isScalable = false;
        /// <summary>
        /// Determines if object is scalable.
        /// </summary>
        public bool IsScalable
        {
            get { return isScalable; }
            set
            {
                isScalable = value;
                RaiseThisPropertyChanged("IsScalable");
            }
        }

        /// <summary>
        /// Unlike the other flags, this field has no initializer, but a bool field still starts
        /// false.
        /// </summary>
        private bool isBeingSimulated;
        public bool IsBeingSimulated
        {
            get { return isBeingSimulated; }
            set
            {
                isBeingSimulated = value;
                RaiseThisPropertyChanged("IsBeingSimulated");
            }
        }

        private bool isLocked = false;
        /// <summary>
        /// Locked nodes will not get some context menu when you right click on it. You also cannot duplicate or delete them.
        /// </summary>
        public bool IsLocked
        {
            get { return isLocked; }
            set
            {
                isLocked = value;
                RaiseThisPropertyChanged("IsLocked");
            }
        }

        #endregion Properties

        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                // A null Parent yields an empty sequence, and base.LinkReferences is not included.
                if (Parent != null)
                    yield return Parent;
            }
        }
    }
}
