/*
 * Base view model that edits an inventory material by replacement. Each setter first checks the
 * dispatcher thread and compares the requested value with the current one. If the value differs,
 * the setter clones the model's UserMaterial, sets the named value on the clone, and hands the
 * clone to the changer as the new "Material" property. Reads go straight to the current material
 * by property name, so a getter sees whatever material the changer has applied.
 */
using System;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Interfaces.System;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Materials
{
   public abstract class BaseUserMaterialViewModel : BaseDataModelViewModel<IInventoryMaterialDataModel>
    {
        protected BaseUserMaterialViewModel(IUiChanger changer,
            IProjectPackageDataStoreProvider projectDataStoreProvider,
            ICurrentViewportContextProvider currentViewportContextProvider, 
            IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue, 
            IUserSettings userSettings, 
            IAnimationAssetAccessor animationAssetAccessor,
            IUiPositionChanger positionChanger,
            IDeveloperSettings developerSettings,
            IComposerProductSettings productSettings)
            : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, positionChanger, animationAssetAccessor, developerSettings, productSettings) {}

        protected void SetUserMaterialProperty(string propertyName, object value)
        {
            // The thread check is skipped when there is no dispatcher; otherwise VerifyAccess
            // throws when called from a thread other than the dispatcher's.
            if (Dispatcher != null) Dispatcher.VerifyAccess();

            // Unchanged values return early so no change is recorded.
            if (object.Equals(GetUserMaterialProperty<object>(propertyName), value))
                return; 

            // The stored material is not mutated here; the clone is passed in whole, so the
            // changer receives a complete replacement object.
            var newMaterial = (UserMaterial)DataModel.Material.Clone();
            newMaterial.SetValue(propertyName, value);

            changer.ChangeProperty(DataModel, "Material", newMaterial);
        }

        protected void SetUserMaterialFloatProperty(string propertyName, float value)
        {
            if (Dispatcher != null) Dispatcher.VerifyAccess();

            // Floats use a tolerance instead of exact equality. For example, with a current value
            // of 0.50000 and a new value of 0.50005, the difference of 0.00005 is under 0.0001, so
            // no change is recorded.
            if (MathHelpers.IsWithinEpsilon(GetUserMaterialProperty<float>(propertyName), value, 0.0001f))
                return;

            var newMaterial = (UserMaterial)DataModel.Material.Clone();
            newMaterial.SetValue(propertyName, value);

            changer.ChangeProperty(DataModel, "Material", newMaterial);
        }

        protected T GetUserMaterialProperty<T>(string propertyName)
        {
            return DataModel.Material.GetValue<T>(propertyName);
        }

        protected void TemporarilySetUserMaterialProperty(string propertyName, object value)
        {
            if (Dispatcher != null) Dispatcher.VerifyAccess();

            if (object.Equals(GetUserMaterialProperty<object>(propertyName), value))
                return;

            var newMaterial = (UserMaterial)DataModel.Material.Clone();
            newMaterial.SetValue(propertyName, value);

            changer.ChangeProperty(DataModel, "Material", newMaterial);

        }

        /// <summary>
        /// Only performs the dispatcher thread check and changes no material state.
        /// </summary>
        protected void FinalizeUserMaterialProperties()
        {
            if (Dispatcher != null) Dispatcher.VerifyAccess();
        }
    }
}
