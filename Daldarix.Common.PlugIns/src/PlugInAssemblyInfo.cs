using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection.Emit;
using Daldarix.Common.PlugIns.Remote;
using Daldarix.Exchange.Common.PlugIn;

namespace Daldarix.Common.PlugIns
{
    internal class PlugInAssemblyInfo
    {
        private readonly List<PlugInTypeInfo> pluginTypeInfoList = new List<PlugInTypeInfo>();

        public PlugInAssemblyInfo(string path, string version, bool couldBeLoaded, RemotePluginStartupInfo remoteStartupInfo, int pluginHostPid)
        {
            Path = path;
            Version = version;
            CouldBeLoaded = couldBeLoaded;
            RemoteStartupInfo = remoteStartupInfo;
            PluginHostPID = pluginHostPid;
        }

        /// <summary>
        /// Gets the path to the plugin assembly.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Gets the version of the assembly.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Gets whether the assembly could be loaded.
        /// </summary>
        /// <remarks>This is set in a constructor.</remarks>
        public bool CouldBeLoaded { get; private set; }

        /// <summary>
        /// Gets the startup information for remote plugin type instantiation.
        /// </summary>
        public RemotePluginStartupInfo RemoteStartupInfo { get; private set; }

        /// <summary>
        /// Gets the PID of the remote PlugInHost process which can be used to track and end the PlugInHost if it's still
        /// running.
        /// </summary>
        public int PluginHostPID { get; private set; }

        /// <summary>
        /// Adds a <see cref="PlugInTypeInfo"/> to the list of this object.
        /// </summary>
        public void AddPluginTypeInfo(PlugInTypeInfo pluginTypeInfo)
        {
            pluginTypeInfoList.Add(pluginTypeInfo);
        }

        /// <summary>
        /// Gets the list of <see cref="PlugInTypeInfo"/> objects.
        /// </summary>
        public IEnumerable<PlugInTypeInfo> GetPluginTypeInfoList()
        {
            return pluginTypeInfoList;
        }
    }
}
