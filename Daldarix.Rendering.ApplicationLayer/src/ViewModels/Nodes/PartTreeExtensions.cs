namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    using System.Collections.Generic;
    using System.Linq;

    using Daldarix.Common.DataModel.ViewModels;

    /// <summary>
    /// Walks of the model and part tree shared by its nodes.
    /// </summary>
    internal static class PartTreeExtensions
    {
        /// <summary>
        /// The node and every node below it, except the given node and what lies below that.
        /// </summary>
        public static IEnumerable<IPartParentViewModel> SelfAndDescendentsExcept(this IPartParentViewModel node, IPartParentViewModel excluded)
        {
            var excludedNodes = new HashSet<IPartParentViewModel>(excluded?.GetSelfAndDescendents() ?? Enumerable.Empty<IPartParentViewModel>());
            return node.GetSelfAndDescendents().Where(vm => !excludedNodes.Contains(vm));
        }
    }
}
