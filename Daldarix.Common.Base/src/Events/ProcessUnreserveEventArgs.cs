using System;

namespace Daldarix.Common.Base.Events
{
    public class ProcessUnreserveEventArgs : EventArgs
    {
        public string Path { get; }
        public bool HandleConditions { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessUnreserveEventArgs" /> class.
        /// </summary>
        /// <param name="path">Path of the file or folder to be unreserved.</param>
        /// <param name="handleConditions">if set to <c>true</c> [handle conditions].</param>
        public ProcessUnreserveEventArgs(string path, bool handleConditions)
        {
            Path = path;
            HandleConditions = handleConditions;
        }
    }
}
