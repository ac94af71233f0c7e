/*
 * A serializable InventoryNode subtype that adds no members of its own.
 */
using System;

namespace Daldarix.Common.Project.Nodes {
     [Serializable]
     [System.Reflection.Obfuscation(Exclude=true)]
     public class AnimationListNode : InventoryNode {
          public AnimationListNode() {
          }
     }
}
