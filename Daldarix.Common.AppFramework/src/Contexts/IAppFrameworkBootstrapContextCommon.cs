/*
 * Declares two context interfaces whose properties each expose a service by its interface type. On
 * each property, an Implementation attribute names the concrete class paired with it. Both
 * interfaces carry a Parent attribute naming IRootContext. IAppFrameworkBootstrapContext inherits
 * the common set and adds user settings, shared application settings and per-user application data
 * folders.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.AppFramework.Environment;
using Daldarix.Common.AppFramework.IO;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Plugins;
using Daldarix.Common.Interfaces.System;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.Common.AppFramework.Contexts
{
    [System.Reflection.Obfuscation(Exclude = true)]
    [Parent(typeof(IRootContext))]
    public interface IAppFrameworkBootstrapContext : IAppFrameworkBootstrapContextCommon, IBootstrapBaseContext
    {
        [Implementation(typeof(UserSettings))]
        IUserSettings UserSettings { get; }

        [Implementation(typeof(SharedApplicationSettings))]
        ISharedApplicationSettings SharedApplicationSettings { get; }

        [Implementation(typeof(UserApplicationDataFolders))]
        IUserApplicationDataFolders ApplicationDataFolders { get; }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    [Parent(typeof(IRootContext))]
    public interface IAppFrameworkBootstrapContextCommon : IBootstrapBaseContext
    {
        [Implementation(typeof(DeveloperSettings))]
        IDeveloperSettings DeveloperSettings { get; }

        [Implementation(typeof(CommandLine))]
        ICommandLine CommandLine { get; }

        [Implementation(typeof(SystemInfo))]
        ISystemInfo SystemInfo { get; }

        [Implementation(typeof(RuntimeEnvironment))]
        IRuntimeEnvironment RuntimeEnvironment { get; }

        [Implementation(typeof(UserFolders))]
        IUserFolders UserFolders { get; }


        [Implementation(typeof(DirectoryOperations))]
        IDirectoryOperations DirectoryOperations { get; }

        [Implementation(typeof(FileOperations))]
        IFileOperations FileOperations { get; }


        /// <summary>
        /// The property name follows the implementing class rather than the IPluginPathProvider
        /// interface it returns.
        /// </summary>
        [Implementation(typeof(HyperPluginPathProvider))]
        IPluginPathProvider HyperPluginPathProvider { get; }
    }
}
