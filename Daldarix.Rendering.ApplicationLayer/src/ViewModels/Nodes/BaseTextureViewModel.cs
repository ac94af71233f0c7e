/*
 * Abstract view-model base for inventory texture data models. It adds no state, forwards every
 * service dependency to BaseDataModelViewModel, and requires each subclass to supply a material
 * view model.
 */
using Daldarix.Common.AppFramework;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes {
    public abstract class BaseTextureViewModel : BaseDataModelViewModel<IInventoryTextureDataModel> {
        #region Constructors
        #region BaseViewModel
        /// <summary>
        /// The nine services are passed straight to the base constructor in the same order; nothing
        /// is checked or stored here.
        /// </summary>
        public BaseTextureViewModel(IUiChanger changer, IProjectPackageDataStoreProvider projectPackageDataStoreProvider, ICurrentViewportContextProvider currentViewportContextProvider, IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue, IUserSettings userSettings, IUiPositionChanger positionChanger, IAnimationAssetAccessor animationAssetAccessor, IDeveloperSettings developerSettings, IComposerProductSettings composerProductSettings)
            : base(changer, projectPackageDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, positionChanger, animationAssetAccessor, developerSettings, composerProductSettings) {
        }
        #endregion
        #endregion

        /// <summary>
        /// Each concrete texture view model chooses which BaseMaterialViewModel to return, so code
        /// holding only this base type can still reach a material view model.
        /// </summary>
        public abstract BaseMaterialViewModel GetBaseMaterialViewModel();
    }
}
