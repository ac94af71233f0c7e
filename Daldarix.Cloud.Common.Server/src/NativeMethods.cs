namespace Daldarix.Cloud.Common.Server
{
    using System;
    using System.IO;

    /// <summary>
    /// File-system calls of the render cache cleaner.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Deletes a file; false when it could not be deleted.
        /// </summary>
        internal static bool DeleteFile(string fileName)
        {
            try
            {
                File.Delete(fileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
