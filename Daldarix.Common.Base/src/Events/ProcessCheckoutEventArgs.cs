using System;

namespace Daldarix.Common.Base.Events
{
    public class ProcessCheckoutEventArgs : EventArgs
    {
        /// <summary>
        /// Passed through unchanged; the constructor does not check it.
        /// </summary>
        public string PhIDToDownload { get; }

        /// <summary>
        /// Get the path of the file or folder to be checked out.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Indicates whether the item being checked out should be loaded
        /// in the same project and version when the checkout is complete.
        /// </summary>
        public bool ReloadInSameProject { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessCheckoutEventArgs" /> class.
        /// </summary>
        /// <param name="path">
        /// The path of the file or folder to be checked out.
        /// </param>
        /// <param name="reloadInSameProject">
        /// Indicates whether the item being checked out should be loaded
        /// in the same project and version when the checkout is complete.
        /// </param>
        public ProcessCheckoutEventArgs(string phIDToDownload, string path, bool reloadInSameProject)
        {
            PhIDToDownload = phIDToDownload;
            Path = path;
            ReloadInSameProject = reloadInSameProject;
        }
    }
}
