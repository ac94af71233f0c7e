namespace Daldarix.Common.Interfaces.Import
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Reflection;
    using Exchange.Scene;
    using Progress;

    /// <summary>
    /// A data store is itself a data source that aggregates child sources, each keyed by the uri it
    /// came from.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IImportDataStore : IImportDataSource, IDisposable
    {
        /// <summary>
        /// Adds a IImportDataSource as a child to the data store
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="dataSource"></param>
        /// <param name="progressState"></param>
        void AddDataSource(ReferencePair uri, IImportDataSource dataSource, IProgressState progressState);
        /// <summary>
        /// Removes a datasource from the datastore, releasing a reference count to the GXL document.
        /// </summary>
        /// <param name="uri"></param>
        void RemoveDataSource(Uri uri);
        /// <summary>
        /// Checks if the data store contains a datasource that came from the given uri.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        bool ContainsDataSource(Uri uri);
        /// <summary>
        /// Gets a data source for a file that was loaded for the platform assembly.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        IImportDataSource GetDataSource(Uri uri);

        /// <summary>
        /// Gets the Uris referenced from this datastore. You may query an ImportDataSource for expansion details
        /// with certain gathered SceneNodeIds.
        /// </summary>
        /// <returns>Empty list if there are no references, huge list of references for large scenes.</returns>
        IList<Uri> GetReferencedUris();
    }
}
