/*
 * Holds an undo/redo provider's current project and a project package data store whose path comes
 * from the temp directory manager's GenerateTempPath. Setting Project calls VerifyOwnership with
 * this provider on each node from the project's Traverse, then raises PropertyChanged for
 * "Project".
 */
using System.ComponentModel;

using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataStore;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Base.General;

namespace Daldarix.Common.DataModel.DataProvider
{
    public class UndoRedoDataProvider: IUndoRedoDataProvider, IProjectPackageDataStoreProvider, IDataProvider, INotifyPropertyChanged
    {
        public UndoRedoDataProvider(ITempDirectoryManager tempDirectoryManager)
        {
            ProjectDataStore = new ProjectPackageDataStore(tempDirectoryManager.GenerateTempPath());
        }

        IProjectDataModel project;
        public IProjectDataModel Project
        {
            get
            {
                return project;
            }
            set
            {
                project = value;
                // A null assignment skips the node walk but still clears the field and raises the
                // change notice.
                if(project != null)
                {
                    // Ensure that the project's nodes are owned by this container.
                    foreach (IBaseDataModel node in project.Traverse())
                    {
                        node.VerifyOwnership(this);
                    }
                }
                // Raised only after the ownership pass, so listeners see a project whose nodes
                // have all been visited.
                PropertyChanged.RaisePropertyChanged(this, "Project");
            }
        }

        public IProjectPackageDataStore ProjectDataStore { get; set; }

        public IBaseDataModel Root
        {
            get
            {
                // Root always returns null for this provider.
                return null;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
