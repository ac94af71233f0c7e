/*
 * Wraps System.IO.Directory calls behind IDirectoryOperations and adds static helpers to ensure a
 * folder exists and to empty one. CanReadAndWrite probes access by actually listing the folder and
 * creating a temporary file, not by permission demands alone.
 */
#region Using Directives
using System.IO;
using System.Security;
using System.Security.Permissions;

using Daldarix.Common.Interfaces.System;
#endregion Using Directives

namespace Daldarix.Common.AppFramework.IO
{
    public class DirectoryOperations : IDirectoryOperations
    {
        public bool Exists(string directory)
        {
            return Directory.Exists( directory );
        }

        public DirectoryInfo CreateDirectory(string path)
        {
            return Directory.CreateDirectory( path );
        }

        public string[] GetFiles(string path)
        {
            return Directory.GetFiles(path);
        }

        public string[] GetDirectories(string path)
        {
            return Directory.GetDirectories( path );
        }
        
        /// <summary>
        /// Missing parent folders are created too, since Directory.CreateDirectory builds the whole
        /// path.
        /// </summary>
        public static void MandateDirectoryExists(string path)
        {
            if (!Directory.Exists( path ) )
            {
                Directory.CreateDirectory( path );
            }
        }
        
        /// <summary>
        /// False when the folder is missing or read or write access is denied; other
        /// exceptions propagate.
        /// </summary>
        public bool CanReadAndWrite(string path)
        {
            try
            {
                // Test to see if the folder exists
                if( !Directory.Exists( path ) )
                {
                    return false;
                }

                // Test to see if the folder is readable
                var readPermission = new FileIOPermission(FileIOPermissionAccess.Read, path);
                readPermission.Demand();
                // Demand checks only code access permissions; listing the entries makes the
                // operating system apply its own access rules, raising UnauthorizedAccessException
                // if reading is denied.
                Directory.GetFileSystemEntries( path );

                // Test to see if the folder is writeable
                var writePermission = new FileIOPermission(FileIOPermissionAccess.Write, path);
                writePermission.Demand();
                // A random name avoids clashing with existing files, and DeleteOnClose removes the
                // probe file when the using block disposes it, so a successful check leaves the
                // folder's contents unchanged.
                using( File.Create( Path.Combine( path, Path.GetRandomFileName() ), 1, FileOptions.DeleteOnClose ) )
                {
                }
            }
            catch (SecurityException)
            {
                return false;
            }
            catch (global::System.UnauthorizedAccessException)
            {
                return false;
            }
            
            return true;
        }
        
        public static bool DeleteAllFiles(string path, bool recursive)
        {
            string[] filePaths;

            try
            {
                if(Directory.Exists(path))
                {
                    // "*.*" matches every file, including ones without an extension. Only files
                    // are deleted; subfolders remain even when recursive is true.
                    filePaths = Directory.GetFiles( path, "*.*", (recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly) );
                    foreach (var filePath in filePaths)
                    {
                        File.Delete( filePath );
                    }

                    return true;
                }
                
                return false;
            }
            catch
            {
                // Any failure, such as a locked file, returns false, but files deleted before it
                // stay deleted.
                return false;
            }
        }
    }
}
