#region

using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    // This interface should be expended into implementations that serve the long tail of
    // all the different ways that we may want to create Nodes.  Are we creating them "into"
    // the handle, the group, the document, etc.
    //
    // Your implementation of an ICreateNode needs to actually create the node, attach
    // it in the right place in the tree, and return the newly created node

    public interface ICreateNode<TNode> where TNode : class, IBaseDataModel
    {
        /// <summary>
        /// The changer is passed in, so the creation is recorded wherever the caller's changes go.
        /// </summary>
        TNode CreateAndAdd(IChanger changer);
    }
}
