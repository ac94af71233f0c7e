using System;
using System.Collections.Generic;
using System.IO;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.PathSettings;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Hands out new, empty folders below the product's temporary folder and deletes the ones it
    /// handed out when disposed.
    /// </summary>
    public class TempDirectoryManager : ITempDirectoryManager
    {
        private static readonly ILog Log = LogManager.GetLogger();

        private readonly List<string> generatedPaths = new List<string>();

        public string GenerateTempPath()
        {
            var path = Path.Combine(FolderPaths.TempViz, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            lock (generatedPaths)
            {
                generatedPaths.Add(path);
            }

            return path;
        }

        /// <summary>
        /// Deletes the folder and all it holds; a failure is logged, not thrown.
        /// </summary>
        public void DeleteTempPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            lock (generatedPaths)
            {
                generatedPaths.Remove(path);
            }

            try
            {
                if (Directory.Exists(path))
                {
                    FileHelpers.CleanDirectory(path);
                    Directory.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Could not delete temporary folder " + path, ex);
            }
        }

        public void Dispose()
        {
            string[] paths;
            lock (generatedPaths)
            {
                paths = generatedPaths.ToArray();
            }

            foreach (var path in paths)
            {
                DeleteTempPath(path);
            }
        }
    }
}
