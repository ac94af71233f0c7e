#pragma warning disable 1591

namespace Daldarix.LorbeTra.Manipulate.Manage {
    
    
    /// <summary>
    /// PrtManager
    /// </summary>
    public partial class PrtManager : global::Daldarix.Common.DataModel.Rendering.IPrtManager {
        
        #region Fields
        
        private readonly global::Daldarix.Common.DataModel.Selections.IProjectSelection projectSelection;
        
        private readonly global::Daldarix.Common.DataModel.Rendering.IPrtMeshGenerator prtMeshGenerator;
        
        private readonly global::Daldarix.Common.DataModel.Interfaces.IProjectPackageDataStoreProvider projectDataStoreProvider;
        
        #endregion
        
        
        /// <summary>
        /// Initializes new instance of PrtManager
        /// </summary>
        /// <param name="projectSelection"></param>
        /// <param name="prtMeshGenerator"></param>
        /// <param name="projectDataStoreProvider"></param>
        public PrtManager(global::Daldarix.Common.DataModel.Selections.IProjectSelection projectSelection, global::Daldarix.Common.DataModel.Rendering.IPrtMeshGenerator prtMeshGenerator, global::Daldarix.Common.DataModel.Interfaces.IProjectPackageDataStoreProvider projectDataStoreProvider) {
            this.projectDataStoreProvider = projectDataStoreProvider;
            this.prtMeshGenerator = prtMeshGenerator;
            this.projectSelection = projectSelection;
        }
    }
}

#pragma warning restore 1591
