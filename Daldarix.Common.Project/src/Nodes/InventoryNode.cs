/*
 * Common base for the inventory node types; it adds no members beyond BaseNode.
 */
namespace Daldarix.Common.Project.Nodes
{
    using System;

    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class InventoryNode : BaseNode
    {
        #region Constructor
        public InventoryNode()
        { }
        #endregion
    }
}
