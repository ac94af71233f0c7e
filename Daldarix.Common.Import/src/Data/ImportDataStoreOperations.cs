/*
 * Helpers for an import data store: one builds source info for a chosen set of URIs, the other
 * removes every data source from the store.
 */
namespace Daldarix.Common.Import.Data
{
  using Daldarix.Common.Asset.Import;
  using Daldarix.Common.Base.Collections;
  using Daldarix.Common.Interfaces.Import;
  using System;
  using System.Collections.Generic;

  public static class ImportDataStoreOperations
  {
    /// <summary>
    /// Returns the store's own Info when the requested URIs match its referenced URIs under
    /// ContainsIdenticalItems. Otherwise it builds new info by assimilating the info of each
    /// requested source held in the store, and requested URIs the store does not hold are skipped.
    /// </summary>
    public static IImportDataSourceInfo GetSubsetInfo(IImportDataStore dataStore,
                                                      IList<Uri> urisToInclude)
    {
      if (urisToInclude.ContainsIdenticalItems(dataStore.GetReferencedUris()))
      {
        return dataStore.Info;
      }
      else
      {
        var subsetInfo = new ImportDataSourceInfo();
        foreach (var uri in urisToInclude)
        {
          if (dataStore.ContainsDataSource(uri))
          {
            var dataSource = dataStore.GetDataSource(uri);
            subsetInfo.Assimilate(dataSource.Info, null);
          }
        }
        return subsetInfo;
      }
    }

    /// <summary>
    /// Removes every data source from a data store.
    /// </summary>
    /// <param name="dataStore">
    /// The data store to clear.
    /// </param>
    public static void ClearImportDataStore(IImportDataStore dataStore)
    {
      // The URI list is read once before removal begins, and each listed source is then removed by
      // its URI.
      var uris = dataStore.GetReferencedUris();

      foreach (var uri in uris)
      {
        dataStore.RemoveDataSource(uri);
      }
    }
  }
}
