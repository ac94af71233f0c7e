/*
 * Declares how an element is placed in the world: a Position and MeshOffset matrix, a parent
 * transform Guid and hierarchy type, instantaneous velocity and rotation, read-only move, rotate
 * and scale capability flags, and settable simulated, locked and enabled states.
 */
using System;
using System.ComponentModel;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Project.Base
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IPositionable
    {
        [Category("Position")]
        Matrix34 Position { get; set; }

        [Category("Position")]
        Matrix34 MeshOffset { get; set; }

        [Category("Position")]
        Guid ParentTransformGuid { get; set; }

        [Category("Position")]
        PositionableHierarchyType ParentTransformType { get; set; }

        [Category("Position")]
        Float3 InstantaneousVelocity { get; set; }

        [Category("Position")]
        Float3 InstantaneousRotation { get; set; }

        [Category("Position")]
        bool IsMovable { get; }

        [Category("Position")]
        bool IsRotatable { get; }

        [Category("Position")]
        bool IsScalable { get; }

        /// <summary>
        /// Hidden keeps designer serialization from persisting IsBeingSimulated.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        bool IsBeingSimulated { get; set; }

        bool IsLocked { get; set; }

        bool IsEnabled { get; set; }
    }
}
