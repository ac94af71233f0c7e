/*
 * Contract for writing a scene, pulled from a scene provider, to a file while reporting progress.
 */
using Daldarix.Exchange.Common.Delegates;
using System.Reflection;

namespace Daldarix.Exchange.Scene.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface ISceneExporter
    {
        SceneExporterInfo SceneExporterInfo { get; }
        void Save(string filename, ISceneProvider sceneProvider, ProgressReportDelegate progressReportDelegate);
    }
}
