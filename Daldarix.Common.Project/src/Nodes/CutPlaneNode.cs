/*
 * Defines a cut plane node that can be moved and rotated but not scaled, with a cap that starts
 * off and mid grey. Its GUID links are the parent transform and the animation nodes listed in
 * AnimationNodeGuidList, which GetAllReferencedNodes reports and ChangeGuidReference rewrites.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.Project.Nodes
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class CutPlaneNode : PositionableNode
    {
        public CutPlaneNode()
        {
            IsMovable = true;
            IsRotatable = true;
            IsScalable = false;
            AnimationNodeGuidList = new GuidList();
            CapEnabled = false;
            CapColor = new Color3F(0.5f ,0.5f, 0.5f);
        }

        /// <summary>
        /// A collection of guids for animated nodes that are targeting this cutplane.
        /// Any action that adds or removes an animation node must update this list.
        /// </summary>
        public GuidList AnimationNodeGuidList { get; set; }
        public bool CapEnabled { get; set; }
        public Color3F CapColor { get; set; }

        #region IBaseNode Members

        public override IList<Guid> GetAllReferencedNodes()
        {
            // The parent transform GUID comes first even when empty, followed by every animation
            // GUID in list order.
            var allGuids = new List<Guid> { ParentTransformGuid };
            allGuids.AddRange(AnimationNodeGuidList);
            return allGuids;
        }

        public override void ChangeGuidReference(Guid oldGuid, Guid newGuid)
        {
            if ( ParentTransformGuid == oldGuid )
                ParentTransformGuid = newGuid;

            // Only the first matching animation entry is replaced; the return ends the method, so
            // later duplicates of oldGuid keep the old value.
            for ( int i = 0; i < AnimationNodeGuidList.Count; i++ )
            {
                if ( AnimationNodeGuidList[i] != oldGuid ) continue;
                AnimationNodeGuidList[i] = newGuid;
                return;
            }
        }

        #endregion
    }
}
