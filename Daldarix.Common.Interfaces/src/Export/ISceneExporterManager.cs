using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;

namespace Daldarix.Common.Interfaces.Export
{
    /// <summary>
    /// Central registry of scene exporters that picks an exporter for a target uri.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ISceneExporterManager
    {
        /// <summary>
        /// List of all file supported by all model exporters, save support only
        /// </summary>
        FileSupportInfo FileSaveSupportInfo { get; }

        /// <summary>
        /// Writes the scene from the provider to the uri with the exporter settings given.
        /// </summary>
        void Export(Uri uri, ISceneProvider sceneProvider, SceneExporterInfo sceneExporterInfo, IProgressState progressState);

        void RegisterExporter(ISceneExporter exporter);

        ICollection<ISceneExporter> GetRegisteredExporters();

        /// <summary>
        /// Checks by exact type, which lets callers avoid registering the same exporter twice.
        /// </summary>
        bool IsExporterOfTypeRegistered(Type type);

        /// <summary>
        /// Gets the exporter info for a uri.  
        /// </summary>
        /// <param name="uri"></param>
        /// <returns>If the uri cannot be exported, then returns a brand new info.</returns>
        SceneExporterInfo GetSceneExporterInfo(Uri uri);
    }
}
