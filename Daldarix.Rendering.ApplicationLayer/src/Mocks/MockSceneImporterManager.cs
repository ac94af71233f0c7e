/*
 * Stands in for an importer manager with fixed answers: registration does nothing, no importer is
 * ever found, every type counts as registered, and listing the importers throws.
 */
namespace Daldarix.Rendering.ApplicationLayer.Mocks
{
    using System;
    using System.Collections.Generic;

    using Daldarix.Common.Interfaces.Import;
    using Daldarix.Exchange.Scene.Interfaces;

    internal class MockSceneImporterManager : ISceneImporterManager
    {
        #region Implementation of ISceneImporterManager

        public void RegisterImporter(ISceneImporter importer)
        {
        }

        public ICollection<ISceneImporter> GetRegisteredImporters()
        {
            throw new NotImplementedException();
        }

        public ISceneImporter GetImporter(Uri uri)
        {
            // Returning null for every URI means callers find no importer for any file.
            return null;
        }

        public bool IsImporterOfTypeRegistered(Type type)
        {
            return true;
        }

        #endregion Implementation of ISceneImporterManager
    }
}
