/*
 * Clipboard actions for model-set data models. Paste clones a set into the current world and
 * renames it. Duplicate rebuilds a set by cloning each model, part and decal one at a time and
 * copying their thumbnails. Drag-and-drop only works between views that share one undo/redo
 * provider. Every edit to the world goes through the context's IChanger, and each new set is
 * attached under the world's "ModelSets" reference.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.LorbeTra.Clipboard.Manage
{
    public class ModelSetActions : NodeActions
    {
        public override IEnumerable<Type> SupportedTypes
        {
            // Only IModelSetDataModel instances are routed to these actions.
            get { return new[] { typeof(IModelSetDataModel) }; }
        }

        /// <summary>
        /// Clones the clipboard set, attaches the clone to the current world's ModelSets through
        /// the changer, then renames it with a name objectNameManager derives from its existing
        /// name; the mapping argument is left untouched.
        /// </summary>
        public override IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext,
            IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            IChanger changer = targetViewContext.Get<IChanger>();

            IModelSetDataModel modelSetDataModel = (IModelSetDataModel)((ICloneableWithGuids)dataModel).Clone(true);

            changer.AddReference((IBaseDataModel)
                ((IWriteableCurrents)targetViewContext.Get<IProjectCurrents>()).CurrentWorld, "ModelSets",
                (IBaseDataModel)modelSetDataModel);


            string newName =
                objectNameManager.CreateName(modelSetDataModel.GetType(),
                    ((BaseDataModel)modelSetDataModel).Name);
            ((BaseDataModel)modelSetDataModel).Name = newName;

            // Returns the clipboard model that was passed in, not the attached clone.
            return dataModel;
        }

        public override IBaseDataModel Duplicate(IBaseDataModel dataModel, IContext viewContext)
        {
            IModelSetDataModel modelSetDataModel = dataModel as IModelSetDataModel;
            // Anything that is not a model set is rejected with NotSupportedException.
            if (modelSetDataModel == null)
            {
                throw new NotSupportedException();
            }
            IChanger changer = viewContext.Get<IChanger>();
            IProjectCurrents currents = viewContext.Get<IProjectCurrents>();


            ModelSetDataModel newModelSet = (ModelSetDataModel)((ICloneableWithGuids)modelSetDataModel).Clone(true);

            // The clone's model and decal lists are emptied so the loops below can refill them
            // with clones made one by one, with no entries left over from the set clone.
            newModelSet.ClearModels();
            newModelSet.ClearDecals();
            foreach (IModelInstanceDataModel childModel in modelSetDataModel.Models)
            {
                ModelInstanceDataModel newModel = (ModelInstanceDataModel)((ICloneableWithGuids)childModel).Clone(true);
                // Parts are cleared too and re-added singly so that each part's thumbnail can be
                // copied across to its clone.
                newModel.ClearParts();


                foreach (IPartInstanceDataModel childPart in
                         childModel.Parts)
                {
                    IPartInstanceDataModel newPart = (IPartInstanceDataModel)((ICloneableWithGuids)childPart).Clone(true);
                    CopyOverThumbnail(childPart, newPart, viewContext, viewContext);

                    newModel.AddPart(newPart);
                }

                newModelSet.AddModel(newModel);
            }

            // Decals are handled after all models, with the same clone-then-copy-thumbnail steps.
            foreach (IDecalDataModel childDecal in (IEnumerable<IDecalDataModel>)modelSetDataModel.Decals)
            {
                IDecalDataModel newDecal = (IDecalDataModel)((ICloneableWithGuids)childDecal).Clone(true);
                CopyOverThumbnail(childDecal, newDecal, viewContext, viewContext);

                newModelSet.AddDecal(newDecal);
            }

            CopyOverThumbnail(modelSetDataModel, newModelSet, viewContext, viewContext);

            // The set is attached only after its models, decals and thumbnail are in place, so the
            // changer records a fully built set.
            changer.AddReference((IBaseDataModel)((IWriteableCurrents)currents).CurrentWorld, "ModelSets", (IBaseDataModel)newModelSet);

            return (IBaseDataModel)newModelSet;
        }

        /// <summary>
        /// A drop is allowed only when source and target views share the same undo/redo provider,
        /// which Drop treats as meaning the same document.
        /// </summary>
        public override bool CanDrop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            if (sourceViewContext.Get<IUndoRedoDataProvider>() != targetViewContext.Get<IUndoRedoDataProvider>())
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Moves nothing. It rejects cross-document drops just as CanDrop does, then makes the
        /// dropped model current in the target's project currents and returns it.
        /// </summary>
        public override IBaseDataModel Drop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            if (sourceViewContext.Get<IUndoRedoDataProvider>() != targetViewContext.Get<IUndoRedoDataProvider>())
            {
                throw new NotSupportedException("Can't drop " + baseDataModel.GetType() + " between two different documents.");
            }

            IProjectCurrents currents = targetViewContext.Get<IProjectCurrents>();


            MakeCurrent(baseDataModel, currents);


            return baseDataModel;
        }
    }
}
