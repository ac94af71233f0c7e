using System;
using System.IO;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.PathSettings;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// A temporary folder manager that also deletes its folders when it is collected without
    /// being disposed.
    /// </summary>
    public class TempDirectoryManagerSelfCleaning : TempDirectoryManager
    {
        private static readonly ILog Log = LogManager.GetLogger();

        ~TempDirectoryManagerSelfCleaning()
        {
            Dispose();
        }

        /// <summary>
        /// Deletes every folder below the product's temporary folder, the ones left behind by
        /// earlier runs included; a folder that cannot be deleted is logged and kept.
        /// </summary>
        public static void CleanupDaldarixTempDirectories()
        {
            if (!Directory.Exists(FolderPaths.TempViz))
            {
                return;
            }

            foreach (var path in Directory.GetDirectories(FolderPaths.TempViz))
            {
                try
                {
                    Directory.Delete(path, true);
                }
                catch (Exception ex)
                {
                    Log.Warn("Could not delete temporary folder " + path, ex);
                }
            }
        }
    }
}
