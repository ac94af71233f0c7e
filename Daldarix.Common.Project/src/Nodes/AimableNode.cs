/*
 * Extends a positionable node with aiming data: a Matrix34 target, a flag that turns aiming on or
 * off, and the Guid of the transform the aim is parented to.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Project.Base;
using System;
using System.Reflection;

namespace Daldarix.Common.Project.Nodes
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class AimableNode : PositionableNode, IAimable, IPositionable
    {
        /// <summary>
        /// New nodes start aimable, with an identity target and Guid.Empty as the aim parent.
        /// </summary>
        public AimableNode()
        {
            this.Target = Matrix34.Identity;
            this.IsAimable = true;
            this.AimParentTransformGuid = Guid.Empty;
        }

        public bool IsAimable { get; set; }

        public Matrix34 Target { get; set; }

        public Guid AimParentTransformGuid { get; set; }
    }
}
