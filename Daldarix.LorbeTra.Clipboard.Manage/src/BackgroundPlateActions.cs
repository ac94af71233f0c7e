/*
 * Handles clipboard paste and drag-drop for background plates of the current scene. Paste clones
 * the plate and points its texture either at the target inventory's texture with the same Guid or
 * at a newly registered copy. It then renames the clone and adds it to the current scene's
 * "BackgroundPlates" through the IChanger. Drop works only within a single document and makes the
 * model current.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.LorbeTra.Clipboard.Manage
{
    public class BackgroundPlateActions : NodeActions
    {
        public override IEnumerable<Type> SupportedTypes => new[] { typeof(IBackgroundPlateDataModel) };

        public override IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext, IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            IDataProvider targetDataProvider = targetViewContext.Get<IDataProvider>();
            IChanger changer = targetViewContext.Get<IChanger>();
            // The clone is cast to the concrete BackgroundPlateDataModel so that its Texture and
            // Name can be reassigned.
            var backgroundPlateClone = (BackgroundPlateDataModel)dataModel.Clone(true);
            if (backgroundPlateClone.Texture != null)
            {
                // Resolving by Guid reuses the target inventory's own texture when it already has
                // one, rather than adding a duplicate.
                var texture = ((IBaseDataModel)targetDataProvider.Project.Inventory).FindByGuid(backgroundPlateClone.Texture.Guid);

                if (texture != null && texture is IInventoryTextureDataModel)
                {
                    backgroundPlateClone.Texture = (IInventoryTextureDataModel)texture;
                }
                else
                {
                    // When there is no match, or the match is not an inventory texture, a texture
                    // clone is added to the inventory's "Textures" and referenced instead.
                    var textureClone = (IInventoryTextureDataModel)backgroundPlateClone.Texture.Clone(true);
                    changer.AddReference(targetDataProvider.Project.Inventory, "Textures", textureClone);
                    backgroundPlateClone.Texture = textureClone;
                }
            }

            // The name manager supplies the final name from the clone's type and its copied name
            // before the clone is attached.
            string name = objectNameManager.CreateName(backgroundPlateClone.GetType(), backgroundPlateClone.Name);
            backgroundPlateClone.Name = name;
            changer.AddReference(targetViewContext.Get<IProjectCurrents>().CurrentScene, "BackgroundPlates", backgroundPlateClone);
            // Returns the source model passed in, not the attached clone.
            return dataModel;
        }

        protected override void InsertDataModelIntoProperPlaceInDocument(IChanger changer, IProjectCurrents currents, IDataProvider dataProvider, IBaseDataModel newData)
        {
            changer.AddReference(currents.CurrentScene, "BackgroundPlates", newData);
        }

        public override bool CanDrop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            // Equal undo/redo providers, compared by reference, mean both views edit the same
            // document.
            if (sourceViewContext.Get<IUndoRedoDataProvider>() != targetViewContext.Get<IUndoRedoDataProvider>())
                return false;

            return true;
        }

        public override IBaseDataModel Drop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            // Throws rather than returning false, so callers that skip CanDrop still cannot drop
            // across documents.
            if (sourceViewContext.Get<IUndoRedoDataProvider>() != targetViewContext.Get<IUndoRedoDataProvider>())
                throw new NotSupportedException("Can't drop " + baseDataModel.GetType() + " between two different documents.");

            IProjectCurrents targetProjectCurrents = targetViewContext.Get<IProjectCurrents>();

            MakeCurrent(baseDataModel, targetProjectCurrents);

            return baseDataModel;
        }
    }
}
