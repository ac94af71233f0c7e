/*
 * Declares the project-level package store. It adds a file-based store for project currents
 * storage and a store mapping asset handle data models to asset wrappers. A provider interface
 * exposes one such store.
 */
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.DataStore;

namespace Daldarix.Common.DataModel.Interfaces
{
    public interface IProjectPackageDataStoreProvider
    {
        IProjectPackageDataStore ProjectDataStore 
        { 
            get; 
        }
    }

    public interface IProjectPackageDataStore : IPackageDataStore<IProjectDataModel>
    {
        IFileBasedDataStore<IProjectCurrentsStorage> ProjectCurrentsStore
        {
            get;
        }

        IDataStore<IAssetHandleDataModel, IAssetWrapper> AssetWrapperStore
        {
            get;
        }

        /// <summary>
        /// Returns a store rooted at copyRootDirectory whose copy leaves out the AssetWrapperStore
        /// contents.
        /// </summary>
        IProjectPackageDataStore CopyAllExceptAssetWrappers(string copyRootDirectory);
    }
}
