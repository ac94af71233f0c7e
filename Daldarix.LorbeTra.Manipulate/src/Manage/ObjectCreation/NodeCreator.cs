using System.Collections.Generic;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Manipulate;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    /// <summary>
    /// Shared base for creators. It provides unique naming and selection of newly created nodes.
    /// </summary>
    internal class NodeCreator<TNode> where TNode : class, IBaseDataModel
    {
        protected readonly IObjectNameManager objectNameManager;

        protected NodeCreator(IObjectNameManager objectNameManager)
        {
            this.objectNameManager = objectNameManager;
        }

        /// <summary>
        /// Replaces the selection with just this node and makes it current.
        /// </summary>
        protected void SetSelection(TNode node, IProjectSelection projectSelection, IProjectCurrents projectCurrents)
        {
            var newSelection = new List<IBaseDataModel> {node};
            projectSelection.Select(newSelection);
            projectCurrents.MakeCurrent(node);
        }

        /// <summary>
        /// Given a base name, this method will provide a valid name for a new object. This will
        /// typically just be the base name since most new objects are orphans in the data model,
        /// but if the base name is already taken, we need to add a uniqueness suffix to the name.
        /// </summary>
        protected string AutoLabel(
            System.Type type,
            string baseLabel)
        {            
            // Uniqueness is delegated to the name manager for the given type.
            return objectNameManager.CreateName(type, baseLabel);
        }
    }
}
