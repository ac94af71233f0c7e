/*
 * Combines the data provider with the project package data store provider. It redeclares Project
 * and ProjectDataStore with the new keyword as settable properties, so both can be replaced
 * through this interface.
 */
using System.Reflection;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.DataStore;

namespace Daldarix.Common.DataModel.DataProvider
{
    [Obfuscation(Exclude = true)]
    public interface IUndoRedoDataProvider : IProjectPackageDataStoreProvider, IDataProvider
    {
        new IProjectDataModel Project { get; set; }

        new IProjectPackageDataStore ProjectDataStore { get; set; }
    }
}
