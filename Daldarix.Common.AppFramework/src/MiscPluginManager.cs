/*
 * Locates and instantiates a plugin implementing T once the object builder finishes building this
 * manager. OnBuiltUp asks PlugInStore for plugins of type T under the folder given by the injected
 * path provider and creates an instance from the first match. Until that call, or when nothing is
 * found, Plugin stays unset, and IsPluginAvailable reports whether it is non-null.
 */
#region Using Directives
using System.Linq;

using Microsoft.Practices.ObjectBuilder;

using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Plugins;
using Daldarix.Common.PlugIns;
#endregion Using Directives

namespace Daldarix.Common.AppFramework
{
    // This is the base class for a generic manager interface to PlugIns found
    // The plugin will be dynamically created
    public class MiscPluginManager<T> : IMiscPluginManager<T>, IBuilderAware
    {
        private readonly IPluginPathProvider _pluginPathProvider;

        //-------------------------------------------------------------------------
        // Construction
        //-------------------------------------------------------------------------
        public MiscPluginManager(IPluginPathProvider pluginPathProvider)
        {
            _pluginPathProvider = pluginPathProvider;
        }

        // -----------------------------------------------------------------------
        // IMiscPluginManager
        // -----------------------------------------------------------------------
        public bool    IsPluginAvailable { get { return( Plugin != null ); } }

        public T Plugin { get; private set; }

        //-------------------------------------------------------------------------
        // IBuilderAware
        //-------------------------------------------------------------------------
        public void OnBuiltUp(string id)
        {
            // Only the first token is used; any further matches are ignored.
            PlugInToken token = PlugInStore.FindPlugIns( typeof( T ), _pluginPathProvider.PluginPath ).FirstOrDefault();
            if( token != null )
            {
                Plugin = token.CreateInstance<T>();
            }
        }

        /// <summary>
        /// Nothing is released on teardown; the created plugin instance is left as it is.
        /// </summary>
        public void OnTearingDown()
        {
        }
    }
}
