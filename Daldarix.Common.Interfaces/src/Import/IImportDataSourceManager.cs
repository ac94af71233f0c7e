namespace Daldarix.Common.Interfaces.Import
{
    using Base.Types;
    using Exchange.Tessellation.Types;
    using Progress;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Reflection;
    using Daldarix.Exchange.Scene;
    using Daldarix.Exchange.Scene.Interfaces;

    [Obfuscation(Exclude = true)]
    public interface IImportDataSourceManager
    {
        /// <summary>
        /// Describes the file types that can be imported.
        /// </summary>
        FileSupportInfo FileLoadSupportInfo { get; }

        /// <summary>
        /// Warnings gathered during import for showing to the user.
        /// </summary>
        IEnumerable<ImportWarning> GetWarningMessages();

        /// <summary>
        /// Equivalent to the overload that takes no hint and does not check whether the file
        /// exists.
        /// </summary>
        SceneImporterInfo GetSceneImporterInfo(Uri uri);

        /// <summary>
        /// Gets an ImportDataSource from a uri and tessellation settings
        /// </summary>
        /// <param name="uri">A uri to the file.</param>
        /// <param name="hint"> Provides additional hint for data import, can be used for any purpose by importer.</param>
        /// <param name="tessellationSettings">Tessellation settings for importing data that has tesselated data.</param>
        /// <param name="rootNodeName">Name for Root Node to be imported.</param>
        /// <param name="progressState">Progress Indicator for import.</param>
        /// <returns>An ImportDataSource instance which must be disposed of when no longer in use. Log any errors during import process.</returns>
        IImportDataSource GetImportDataSource(Uri uri, Base.Types.ImporterHint hint, MeshRefinementData tessellationSettings, string rootNodeName, IProgressState progressState);

        /// <summary>
        /// When checkIfFileExists is true, the file must exist for the importer lookup to proceed.
        /// </summary>
        SceneImporterInfo GetSceneImporterInfo(Uri uri, ImporterHint hint, bool checkIfFileExists);
        /// <summary>
        /// Returns the importer used for the uri.
        /// </summary>
        ISceneImporter GetSceneImporter(Uri uri);
    }
}
