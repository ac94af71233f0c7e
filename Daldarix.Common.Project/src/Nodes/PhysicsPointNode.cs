/*
 * A PositionableNode subtype whose constructor sets nothing and which adds no members.
 */
using System;

namespace Daldarix.Common.Project.Nodes {
     [Serializable]
     [System.Reflection.Obfuscation(Exclude=true)]
     public class PhysicsPointNode : PositionableNode {
          public PhysicsPointNode() {
          }
     }
}
