/*
 * Clipboard and drag-and-drop handling for inventory textures. Pasting and cross-document dropping
 * each deep-clone the texture with Clone(true) and add the copy under the project inventory's
 * "Textures" through the target view's IChanger. Paste then names the copy through the
 * IObjectNameManager. Drop instead first checks whether the texture is already present, and
 * afterwards hands the source and target contexts to the base helpers for the thumbnail and the
 * asset. Dragging and dropping are allowed for every texture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Base.Collections;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.LorbeTra.Clipboard.Manage
{
    public partial class InventoryTextureActions : NodeActions
    {
        public override IEnumerable<Type> SupportedTypes
        {
            get { return new[] { typeof(IInventoryTextureDataModel)}; }
        }

        public override IBaseDataModel Paste(IBaseDataModel dataModel, IContext targetViewContext, IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            IChanger targetChanger = targetViewContext.Get<IChanger>();
            var newData = (IInventoryTextureDataModel)((ICloneableWithGuids)dataModel).Clone(true);
            targetChanger.AddReference(targetViewContext.Get<IDataProvider>().Project.Inventory, "Textures", newData);

            // The name manager receives the copy's type and its current name as the base for the
            // new name; the copy is renamed after it has already been added to the inventory.
            var newName = objectNameManager.CreateName(newData.GetType(), newData.Name);
            ((BaseDataModel)newData).Name = newName;
            return dataModel;
        }

        protected override void InsertDataModelIntoProperPlaceInDocument(IChanger changer, IProjectCurrents currents, IDataProvider dataProvider, IBaseDataModel newData)
        {
            changer.AddReference(dataProvider.Project.Inventory, "Textures", newData);
        }

        public override bool CanDrag()
        {
            return true;
        }

        public override bool CanDrop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            // Always true, so the type check falls to Drop, which throws ArgumentException for any
            // model that is not an IInventoryTextureDataModel.
            return true;
        }

        public override IBaseDataModel Drop(IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext)
        {
            var inventoryTextureDataModel = (baseDataModel as IInventoryTextureDataModel);
            if (inventoryTextureDataModel == null) throw new ArgumentException("Not an IInventoryTextureDataModel");

            var targetDataProvider = targetViewContext.Get<IDataProvider>();
            var targetChanger = targetViewContext.Get<IChanger>();

            // When the target inventory already contains this model, as when dropping within the
            // same project, it is returned unchanged and nothing is cloned or copied.
            if (targetDataProvider.Project.Inventory.Textures.Contains(inventoryTextureDataModel)) return inventoryTextureDataModel;

            var newInventoryTexture = (IInventoryTextureDataModel)((ICloneableWithGuids)inventoryTextureDataModel).Clone(true);
            targetChanger.AddReference(targetDataProvider.Project.Inventory, "Textures", newInventoryTexture);

            // Both helpers run only after the clone is in the target inventory, and they receive
            // the original model as source and the clone as destination.
            CopyOverThumbnail(baseDataModel, newInventoryTexture, sourceViewContext, targetViewContext);
            CopyAssetAcrossDocuments(sourceViewContext, targetViewContext, inventoryTextureDataModel, newInventoryTexture);

            return newInventoryTexture;
        }
    }
}
