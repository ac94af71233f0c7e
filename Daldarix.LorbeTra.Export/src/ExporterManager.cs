using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Import.Utility;
using Daldarix.Common.Interfaces.Export;
using Daldarix.Common.Interfaces.Plugins;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.PlugIns;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.LorbeTra.Export
{
    /// <summary>
    /// The export entry point of the application: holds the scene exporter plug-ins found in the
    /// plug-in path, offers the file kinds they save, and hands a scene to the exporter chosen by
    /// the target file's name.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ExporterManager : ISceneExporterManager, IBuilderAware
    {
        private readonly IPluginPathProvider pluginPathProvider;
        private readonly Dictionary<ISceneExporter, FileSupportInfo> exporterToFileSupportInfoDictionary = new Dictionary<ISceneExporter, FileSupportInfo>();
        private FileSupportInfo fileSaveSupportInfo = new FileSupportInfo();

        public ExporterManager(IPluginPathProvider pluginPathProvider)
        {
            this.pluginPathProvider = pluginPathProvider;
        }

        #region IBuilderAware Members

        /// <summary>
        /// ObjectBuilder calls this after build-up. Each exporter plug-in is created and registered
        /// on its own, so one that fails is skipped and the rest still load.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            foreach (PlugInToken token in PlugInStore.FindPlugIns(typeof(ISceneExporter), this.pluginPathProvider.PluginPath))
            {
                try
                {
                    this.RegisterExporter(token.CreateInstance<ISceneExporter>());
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine(exception);
                }
            }
        }

        public void OnTearingDown()
        {
        }

        #endregion

        #region ISceneExporterManager Members

        public FileSupportInfo FileSaveSupportInfo
        {
            get { return this.fileSaveSupportInfo; }
        }

        /// <summary>
        /// Throws NotSupportedException when no registered exporter saves files of the uri's name.
        /// </summary>
        public void Export(Uri uri, ISceneProvider sceneProvider, SceneExporterInfo sceneExporterInfo, IProgressState progressState)
        {
            ISceneExporter exporter = this.GetExporter(uri);
            if (exporter == null)
            {
                throw new NotSupportedException($"Could not save given file with any registered exporter: {uri}.");
            }

            exporter.Save(uri.LocalPath, sceneProvider, (progress, message) => progressState.CreateTask(progress, message).Dispose());
        }

        /// <summary>
        /// Registering the same exporter instance twice throws ArgumentException.
        /// </summary>
        public void RegisterExporter(ISceneExporter exporter)
        {
            FileSupportInfo fileSupportInfo = ExchangeBasicTypesConverter.BuildFileSupportInfo(exporter.SceneExporterInfo.FileTypeDescriptionToFilePatternListDictionary);
            this.exporterToFileSupportInfoDictionary.Add(exporter, fileSupportInfo);
            this.fileSaveSupportInfo.Assimilate(fileSupportInfo, true);
        }

        public ICollection<ISceneExporter> GetRegisteredExporters()
        {
            return new List<ISceneExporter>(this.exporterToFileSupportInfoDictionary.Keys);
        }

        public bool IsExporterOfTypeRegistered(Type type)
        {
            return this.exporterToFileSupportInfoDictionary.Keys.Any(exporter => exporter.GetType() == type);
        }

        public SceneExporterInfo GetSceneExporterInfo(Uri uri)
        {
            ISceneExporter exporter = this.GetExporter(uri);
            return exporter != null ? exporter.SceneExporterInfo : new SceneExporterInfo();
        }

        #endregion

        /// <summary>
        /// The first registered exporter whose file patterns match the uri, or null.
        /// </summary>
        private ISceneExporter GetExporter(Uri uri)
        {
            return this.exporterToFileSupportInfoDictionary.Keys.FirstOrDefault(exporter => this.exporterToFileSupportInfoDictionary[exporter].SupportsUri(uri));
        }
    }
}
