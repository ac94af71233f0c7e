using System.IO;
using System.Linq;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Helps during the recovery states.
    /// </summary>
    public class AutoRecoveryHelper
    {
        /// <summary>
        /// Recovery data lives under _userSettings.AutosaveFolder; every method here reads that
        /// path when it is called.
        /// </summary>
        private readonly IUserSettings _userSettings;
        private const long CURRENT_DISK_SPACE_MULTIPLIER = 3;

        /// <summary>
        /// Determines the total required disk space for recovery.
        /// </summary>
        private long DetermineTotalRequiredDiskSpaceForRecovery()
        {
            long totalBytes = 0;
            // Counts every file in the folder and all subfolders, not only *.svpj.
            // Directory.GetFiles throws if the folder does not exist.
            string[] allFiles = Directory.GetFiles(_userSettings.AutosaveFolder, "*", SearchOption.AllDirectories);
            foreach (string filePath in allFiles)
            {
                var fileInfo = new FileInfo(filePath);
                totalBytes += fileInfo.Length;
            }

            return totalBytes;
        }

        /// <summary>
        /// Calculates free space on the disk
        /// </summary>
        /// <param name="driveName">Works only with drive name E.g. "C:\\"</param>
        private long GetTotalFreeSpace(string driveName)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady && drive.Name == driveName)
                {
                    return drive.TotalFreeSpace;
                }
            }
            // -1 when no ready drive has that exact name. IsThereEnoughDiskSpace then returns
            // false, because the requirement is never negative.
            return -1;
        }

        public AutoRecoveryHelper(IUserSettings settings)
        {
            _userSettings = settings;
        }

        /// <summary>
        /// Check whether recovery files exist.
        /// </summary>
        public bool DoRecoveryFilesExist()
        {
            // Only top-level *.svpj files count as recovery files, and a missing folder means
            // none.
            return Directory.Exists(_userSettings.AutosaveFolder) && Directory.GetFiles(_userSettings.AutosaveFolder, "*.svpj").Any();
        }

        /// <summary>
        /// Determines if there is enough disk space for the recovery files to be moved.
        /// We are using 3X current folder size.
        /// </summary>
        public bool IsThereEnoughDiskSpace()
        {

            // Example: 200 MB of autosave files requires more than 600 MB free. The comparison is
            // strict, so exactly 600 MB fails.
            long totalFilesSize = DetermineTotalRequiredDiskSpaceForRecovery() * CURRENT_DISK_SPACE_MULTIPLIER;
            // The first three characters are taken as the drive root, so "C:\Autosave" gives
            // "C:\", matching DriveInfo.Name.
            long freeDiskSpace = GetTotalFreeSpace(_userSettings.AutosaveFolder.Substring(0, 3));

            return freeDiskSpace > totalFilesSize;
        }
    }
}
