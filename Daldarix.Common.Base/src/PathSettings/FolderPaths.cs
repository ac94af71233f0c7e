using System;
using System.IO;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Base.PathSettings
{
    /// <summary>
    /// The product's data folders, each named "publisher\publisher product year" below its
    /// system folder. The folders are not created here.
    /// </summary>
    public static class FolderPaths
    {
        /// <summary>
        /// Per-user data, below local application data.
        /// </summary>
        public static string LocalAppDataViz => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            ProductVersionUtil.PublisherName,
            ProductVersionUtil.PublisherProductVersionName);

        /// <summary>
        /// Data shared by all users of the machine, below common application data.
        /// </summary>
        public static string ProgramDataViz => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            ProductVersionUtil.PublisherName,
            ProductVersionUtil.PublisherProductVersionName);

        /// <summary>
        /// Scratch files, below the user's temporary folder.
        /// </summary>
        public static string TempViz => Path.Combine(
            Path.GetTempPath(),
            ProductVersionUtil.PublisherProductVersionName);
    }
}
