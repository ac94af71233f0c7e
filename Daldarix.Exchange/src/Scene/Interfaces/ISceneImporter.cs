using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Tessellation.Types;

namespace Daldarix.Exchange.Scene.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface ISceneImporter : ISceneProvider
    {
        SceneImporterInfo SceneImporterInfo { get; }

        /// <summary>
        /// Files besides the main one that belong to the loaded scene, for example referenced
        /// parts of an assembly.
        /// </summary>
        List<string> AssemblySubfiles { get; }

        bool AcceptsHint(ImporterHint hint);

        bool preLoad(string filename);

        /// <summary>
        /// Reads the file; the scene is then fetched through ISceneProvider until Unload.
        /// </summary>
        bool Load(string filename, MeshRefinementData tessSettings, ProgressReportDelegate progressReportDelegate);

        void Unload();

        void Shutdown();

        List<ImportWarning> GetWarningMessages();
    }
}
