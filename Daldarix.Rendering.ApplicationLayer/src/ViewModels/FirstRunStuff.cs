/*
 * Checks and repairs the user's folder settings. RepairAnyMissingPathsAndDefaultProject fills each
 * empty or unreadable folder setting with a subfolder of the documents folder named after its key,
 * then creates each folder on disk. IsValidDocumentsFolder tests a candidate documents folder for
 * existence, for permission demands, and for the ability to create a file in it.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation( Exclude = true )]
    public class FirstRunStuff : IFirstRunStuff
    {
        private readonly IUserSettings userSettings;

        public FirstRunStuff( IUserSettings userSettings )
        {
            this.userSettings = userSettings;
        }

        /// <summary>
        /// Throws when no documents folder is set, since every repaired path is built under it.
        /// Each setting is read and written by reflection through the PropertyInfo stored for its
        /// key. For example, a key whose ToString gives "Materials" becomes
        /// DocumentsFolder\Materials. Any other failure, including a folder that cannot be created,
        /// stops the loop and returns false, and settings changed before that point stay changed.
        /// </summary>
        public bool RepairAnyMissingPathsAndDefaultProject()
        {
            if(string.IsNullOrEmpty(userSettings.DocumentsFolder))
            {
                throw new Exception("DocumentsFolder is not set");
            }

            try
            {
                foreach( var key in userSettings.FolderDictionary.Keys)
                {
                    var propertyInfo = userSettings.FolderDictionary[key];
                    try
                    {
                        if( string.IsNullOrEmpty( ( string )propertyInfo.GetGetMethod().Invoke( userSettings, null ) ) )
                        {
                            propertyInfo.GetSetMethod().Invoke( userSettings, new object[] { Path.Combine( userSettings.DocumentsFolder, key.ToString() ) } );
                        }
                    }
                    catch(TargetInvocationException ex) when (ex.InnerException is ConfigurationException)
                    {
                        // Because the getter runs through reflection, a ConfigurationException
                        // arrives wrapped in a TargetInvocationException. That case is treated
                        // like an empty value and overwritten with the default path.
                        propertyInfo.GetSetMethod().Invoke( userSettings, new object[] { Path.Combine( userSettings.DocumentsFolder, key.ToString() ) } );
                    }

                    // Reads the setting back, so the folder created is the stored value, whether
                    // just repaired or already present.
                    CreateMissingFolder( ( string )propertyInfo.GetGetMethod().Invoke( userSettings, null ) );
                }
            }
            catch( Exception )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Empty paths are skipped. CreateDirectory does nothing for a folder that already exists
        /// and also creates any missing parent folders.
        /// </summary>
        private static void CreateMissingFolder( string path )
        {
            if( string.IsNullOrEmpty( path ) )
                return;
            Directory.CreateDirectory( path );
        }

        public bool IsValidDocumentsFolder( string path )
        {
            // A null or empty path is rejected here before any file system call.
            if ( string.IsNullOrEmpty( path ) )
                return false;

            try
            {
                // Missing folders are rejected before permissions are checked; only a
                // SecurityException or a file the folder refuses counts as invalid, and other
                // exceptions reach the caller.
                if ( !Directory.Exists( path ) )
                    return false;

                // Create a permission object to check for specific path access
                var readPermission = new FileIOPermission( FileIOPermissionAccess.Read, path );
                readPermission.Demand();

                // Create a permission object to check for specific path access
                var writePermission = new FileIOPermission( FileIOPermissionAccess.Write, path );
                writePermission.Demand();

                // The demands check code access only; a file created and deleted again checks the
                // rights the file system grants.
                using ( File.Create( Path.Combine( path, Path.GetRandomFileName() ), 1, FileOptions.DeleteOnClose ) ) { }

            }
            catch (System.Security.SecurityException)
            {
                return false;
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                return false;
            }
            return true;
        }
    }
}
