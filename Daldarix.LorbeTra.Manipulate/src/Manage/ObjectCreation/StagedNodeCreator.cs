/*
 * Base for creators that build a node in stages: a permission check, construction by the subclass,
 * insertion into the document through the changer, and then, for two of the entry points,
 * selection. Each public entry point returns null when CheckAllowed fails or when construction
 * returns null, and in those cases nothing is added or selected. Subclasses supply the
 * construction and the place in the document, while CheckAllowed allows everything unless it is
 * overridden.
 */
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Manipulate;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    internal abstract class StagedNodeCreator<TDataModel> : NodeCreator<TDataModel>, ICreateNode<TDataModel>
        where TDataModel : class, IBaseDataModel
    {
        protected readonly IProjectSelection projectSelection;
        protected readonly IProjectCurrents projectCurrents;

        protected StagedNodeCreator(IObjectNameManager objectNameManager,
            IProjectSelection projectSelection, IProjectCurrents projectCurrents) : base(objectNameManager)
        {
            this.projectSelection = projectSelection;
            this.projectCurrents = projectCurrents;
        }

        public TDataModel CreateAndAdd(IChanger changer)
        {
            if (!CheckAllowed())
                return null;
            // A null here, such as the one TextureCreator returns when its dialog is cancelled, is
            // passed straight back without touching the document.
            TDataModel node = CreateInternal();
            if (node != null)
            {
                AddToDocument(node, changer);
                // Selection runs only after the node has been added to the document.
                SetSelection(node, projectSelection, projectCurrents);
            }

            return node;
        }

        public TDataModel CreateAndAdd(IChanger changer, string pathToImage)
        {
            if (!CheckAllowed())
                return null;
            TDataModel node = CreateInternalWithPath(pathToImage);
            if (node != null)
            {
                AddToDocument(node, changer);
                SetSelection(node, projectSelection, projectCurrents);
            }

            return node;
        }

        /// <summary>
        /// Same flow as the first CreateAndAdd, but the current selection is left as it was.
        /// </summary>
        public TDataModel CreateAndAddWithoutSelection(IChanger changer)
        {
            if (!CheckAllowed())
                return null;
            TDataModel node = CreateInternal();
            if (node != null)
            {
                AddToDocument(node, changer);
            }

            return node;
        }

        protected abstract void AddToDocument(TDataModel dataModel, IChanger changer);

        protected virtual bool CheckAllowed()
        {
            return true;
        }

        protected abstract TDataModel CreateInternal();
        protected abstract TDataModel CreateInternalWithPath(string pathIn);
    }
}
