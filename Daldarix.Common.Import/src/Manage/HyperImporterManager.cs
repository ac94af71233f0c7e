/*
 * Scene importer manager that finds its importers as plug-ins. LoadImporters overrides the base
 * class hook: it searches the provider's plug-in path for ISceneImporter implementations and
 * registers one created instance per token. The file system goes to the base class, and the
 * context is kept in a field.
 */
using System;
using System.Reflection;
using Daldarix.Common.Interfaces.Plugins;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.PlugIns;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Import.Manage
{
    [Obfuscation(Exclude = true)]
    public class HyperImporterManager : ImporterManager
    {
        private readonly IContext context;
        private readonly IPluginPathProvider pluginPathProvider;

        public HyperImporterManager(IPluginPathProvider pluginPathProvider, IUriFileSystem uriFileSystem, IContext context)
            : base(uriFileSystem)
        {
            this.context = context;
            this.pluginPathProvider = pluginPathProvider;
        }

        protected override void LoadImporters()
        {
            // find all importers, register them
            foreach (PlugInToken token in PlugInStore.FindPlugIns(typeof(ISceneImporter), pluginPathProvider.PluginPath))
            {
                // If creating or registering an importer throws, that importer is skipped and the
                // loop moves on to the next token.
                try
                {
                    RegisterImporter(token.CreateInstance<ISceneImporter>());
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
