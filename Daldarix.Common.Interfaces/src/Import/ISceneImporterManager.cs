namespace Daldarix.Common.Interfaces.Import
{
    using global::System;
    using Daldarix.Exchange.Scene.Interfaces;
    using global::System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface ISceneImporterManager
    {
        /// <summary>
        /// Register an importer instance for use with importing data from URI's
        /// </summary>
        /// <param name="importer"></param>
        void RegisterImporter(ISceneImporter importer);

        /// <summary>
        /// Returns a collection of registered importers
        /// </summary>
        /// <returns></returns>
        global::System.Collections.Generic.ICollection<ISceneImporter> GetRegisteredImporters();

        /// <summary>
        /// Returns an importer for the given uri (used for import and tessellation)
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        ISceneImporter GetImporter(Uri uri);

        /// <summary>
        /// Checks to see if we have this type of importer registered. Useful for seeing if a 3DExchange module is loaded.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        bool IsImporterOfTypeRegistered(Type type);
    }
}
