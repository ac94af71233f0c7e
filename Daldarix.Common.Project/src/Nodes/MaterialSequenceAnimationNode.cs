/*
 * A serializable node type that adds no members beyond those of SequenceAnimationNodeBase.
 */
using System;

namespace Daldarix.Common.Project.Nodes {
     [Serializable]
     [System.Reflection.Obfuscation(Exclude=true)]
     public class MaterialSequenceAnimationNode : SequenceAnimationNodeBase {
          public MaterialSequenceAnimationNode() {
          }
     }
}
