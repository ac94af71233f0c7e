/*
 * Exposes the static System.IO.File calls as instance methods behind IFileOperations. Each method
 * hands its arguments straight to the File method of the same name and returns its result, adding
 * no checks, so exceptions and the handling of null or empty paths are exactly those of File.
 */
#region Using Directives
using System;
using System.IO;

using Daldarix.Common.Interfaces.System;
#endregion Using Directives

namespace Daldarix.Common.AppFramework.IO
{
    public class FileOperations : IFileOperations
    {
        public bool Exists(string path)
        {
            return File.Exists( path );
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it; an existing file is truncated.
        /// </summary>
        public FileStream Create(string path)
        {
            return File.Create( path );
        }

        public FileStream OpenRead(string path)
        {
            return File.OpenRead( path );
        }

        /// <summary>
        /// Unlike Create, an existing file is not truncated, so bytes past the end of what is
        /// written remain.
        /// </summary>
        public FileStream OpenWrite(string path)
        {
            return File.OpenWrite( path );
        }

        public FileStream Open(string path, FileMode mode, FileAccess access)
        {
            return File.Open( path, mode, access );
        }

        /// <summary>
        /// Throws if the destination already exists; the overload below can replace it.
        /// </summary>
        public void Copy(string sourceFileName, string destFileName)
        {
            File.Copy( sourceFileName, destFileName );
        }

        public void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            File.Copy( sourceFileName, destFileName, overwrite );
        }

        public void Move(string sourceFileName, string destFileName)
        {
            File.Move( sourceFileName, destFileName );
        }

        public void Delete(string path)
        {
            File.Delete( path );
        }

        public DateTime GetCreationTime(string path)
        {
            return File.GetCreationTime( path );
        }

        public DateTime GetLastWriteTime(string path)
        {
            return File.GetLastWriteTime( path );
        }

        public void SetAttributes(string path, FileAttributes fileAttributes)
        {
            File.SetAttributes( path, fileAttributes );
        }
    }
}
