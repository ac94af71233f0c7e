/*
 * Hierarchical context exposing the project document. Its attributes give the property the
 * ProjectDocument implementation and the AssignLast creation rule, and list INodeEvents, IGetNode
 * and ISubtree as the interfaces it provides.
 */
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Common.Project.Project;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.Common.Project.Contexts
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IProjectDocumentContext : IHierarchicalContext
    {
		/// <summary>
        /// Gets the project document.
        /// </summary>
        [Build(CreationRules.AssignLast)]
        [Implementation(typeof(ProjectDocument))]
        [Provides(typeof(INodeEvents))]
        [Provides(typeof(IGetNode))]
        [Provides(typeof(ISubtree))]
        IProjectDocument ProjectDocument { get; }

   }
}
