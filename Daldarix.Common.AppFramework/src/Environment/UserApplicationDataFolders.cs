/*
 * Picks the per-user product data folder once at construction and hands it out through
 * ProductFolder. For a process named OfflineRendererConsole, the path is built from the user
 * profile folder; any other process uses FolderPaths.LocalAppDataViz.
 */
using System;
using System.Diagnostics;
using System.IO;
using Daldarix.Common.AppFramework.IO;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.PathSettings;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.AppFramework.Environment
{
    public class UserApplicationDataFolders : IUserApplicationDataFolders
    {
        public UserApplicationDataFolders()
        {
            var processObject = Process.GetCurrentProcess();
            if (processObject != null && processObject.ProcessName == "OfflineRendererConsole")
            {
                // this calculates the user profile folder based on local appdata
                var userProfileFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                var localAppDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                // Keeps the local app data path from "\AppData" onward and appends it to the
                // profile folder. For example, profile C:\Users\a with local app data
                // X:\p\AppData\Local gives C:\Users\a\AppData\Local.
                var appDataIndex = localAppDataFolder.IndexOf("\\AppData");
                userProfileFolder = userProfileFolder + localAppDataFolder.Substring(appDataIndex);

                productFolder = Path.Combine(userProfileFolder, ProductVersionUtil.PublisherName, ProductVersionUtil.PublisherProductVersionName);
            }
            else
            {
                productFolder = FolderPaths.LocalAppDataViz;
            }
        } 

        private readonly string productFolder;
        public string ProductFolder
        {
            get
            {
                // The folder goes through MandateDirectoryExists on every read, not once at
                // construction.
                DirectoryOperations.MandateDirectoryExists(productFolder);
                return productFolder;
            }
        }               
    }
}
