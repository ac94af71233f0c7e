/*
 * Serializable model instance subtype with an empty constructor and no members of its own.
 */
using System;
using System.Reflection;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.Project.Nodes
{
	[Serializable]
	[Obfuscation(Exclude = true)]
    public class CarInstanceNode : ModelInstanceNode
    {
        public CarInstanceNode()
        {
        }
    }
}
