/*
 * Tests ancestry by walking ParentNode links upward, comparing each parent by reference to the
 * candidate.
 */
using Daldarix.Common.Project.Nodes;

namespace Daldarix.Common.DataModel.DataProvider
{
  internal static class BaseNodeExtensions
  {
    internal static bool IsDescendantOf(this BaseNode baseNode, BaseNode ancestorCandidateNode)
    {
      // A root is a descendant of nothing, itself included.
      if (baseNode.ParentNode == null)
        return false;

      if (baseNode.ParentNode == ancestorCandidateNode)
        return true;

      return baseNode.ParentNode.IsDescendantOf(ancestorCandidateNode);
    }
  }
}
