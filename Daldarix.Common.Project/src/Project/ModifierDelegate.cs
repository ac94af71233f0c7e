/*
 * Delegate type for a callback that modifies one node of a given BaseNode subtype.
 */
using Daldarix.Common.Asset.Versioning;
using Daldarix.Common.Project.Project;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.Common.Project.Project
{
    public delegate void ModifierDelegate<TNode>(TNode node) where TNode : Nodes.BaseNode;
}
