/*
 * Backs a model-set node in the UI, exposing model count, polygon count and a locked flag as
 * change-notifying properties, and can halt and reset the physics simulation through the physics
 * manager it receives.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using System.Reflection;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Controls;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Animation.Physics.Manage;
using Daldarix.Common.Animation.Physics.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    [Obfuscation(Exclude = true)]
    public class ModelSetNodeViewModel : BaseDataModelViewModel<IModelSetDataModel>, ISmartComboBoxItem
    {

        /// <summary>
        /// Set only when the injected manager is a PhysicsManager, since the `as` cast yields null
        /// otherwise; StopPhysics requires it to be non-null.
        /// </summary>
        private PhysicsManager physicsManager;

        private int modelCount = 0;
        private int polygonCount = 0;
        private bool locked = false;
        public ModelSetNodeViewModel(IUiChanger changer, IProjectPackageDataStoreProvider projectDataStoreProvider, ICurrentViewportContextProvider currentViewportContextProvider, IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue, IUserSettings userSettings, IUiPositionChanger positionChanger, IAnimationAssetAccessor animationAssetAccessor, IDeveloperSettings developerSettings, IComposerProductSettings productSettings, IPhysicsManager physicsManager)
			: base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, positionChanger, animationAssetAccessor, developerSettings, productSettings)
		{
            this.physicsManager = physicsManager as PhysicsManager;
        }

        public int ModelCount
        {
            get { return modelCount; }
            // Each set raises a change notification even when the value is unchanged, so bound
            // views refresh on every assignment.
            set { modelCount = value; RaiseThisPropertyChanged("ModelCount"); }
        }

        public int PolygonCount
        {
            get { return polygonCount; }
            set { polygonCount = value; RaiseThisPropertyChanged("PolygonCount"); }
        }

        public bool Locked
        {
            get { return locked; }
            set { locked = value; RaiseThisPropertyChanged("Locked"); }
        }


        /// <summary>
        /// Stops the simulation only if it is active, then clears the stored simulation states in
        /// either case, so states are reset even when physics was not running.
        /// </summary>
        public void StopPhysics()
        {
            if (physicsManager.IsPhysicsActive == true)
            {
                physicsManager.Stop(false);
            }

            physicsManager.ClearSimulationStates();
        }
	}
}
