/*
 * Stores the current animation set Guid and a list of animation set Guids. The list starts empty
 * rather than null.
 */
using System;
using Daldarix.Common.Base.Collections;

namespace Daldarix.Common.Project.Nodes {
     [Serializable]
     [System.Reflection.Obfuscation(Exclude=true)]
     public class ModelSetNode : BaseNode {
          public ModelSetNode() {
          }

          public Guid CurrentAnimationSetGuid { get; set; }
          public GuidList AnimationSetNodeGuidList { get ; set ; } = new GuidList();
     }
}
