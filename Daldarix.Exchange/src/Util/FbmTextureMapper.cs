/*
 * Copies the textures from the ".fbm" folder beside an .fbx file into a new temporary directory
 * and maps each original path to its copy. Lookups through MapTexture then redirect to the copies.
 * The map is shared static state: each Initialize call replaces it, and it must have run before
 * MapTexture, since the map is created only there. Failures are logged, not thrown, and any
 * entries copied before the failure stay in the map. Keys are the paths from Directory.GetFiles,
 * and lookups need an exact, case-sensitive match.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using System;
using System.Collections.Generic;
using System.IO;

namespace Daldarix.Exchange.Util
{
    public static class FbmTextureMapper
    {
        private static Dictionary<string, string> _textureMapping;

        public static void Initialize(string filename, ILog log )
        {
            try
            {
                // Resetting first means a non-FBX file or an absent folder leaves an empty map and
                // clears any earlier mapping.
                _textureMapping = new Dictionary<string, string>();
                if ( !IsFbxFile( filename ) )
                {
                    return;
                }

                var fbmFolder = Path.GetDirectoryName( filename );
                if ( fbmFolder == null )
                {
                    // GetDirectoryName returns null for a root path, so the folder is then taken
                    // as relative to the working directory.
                    fbmFolder = String.Empty;
                }

                var filenameWithoutEnding = Path.GetFileNameWithoutExtension( filename );

                // For example, "C:\scenes\car.fbx" looks for "C:\scenes\car.fbm".
                var fbmDirectory = Path.Combine( fbmFolder, filenameWithoutEnding + ".fbm" );
                if ( !Directory.Exists( fbmDirectory ) )
                {
                    return;
                }

                var tempDirectoryManager = new TempDirectoryManager();
                var newTempDirectory = tempDirectoryManager.GenerateTempPath();
                foreach ( var texturePath in Directory.GetFiles( fbmDirectory ) )
                {
                    var newPath = Path.Combine( newTempDirectory, Path.GetFileName( texturePath ) );
                    // Overwrites an existing file of the same name in the temporary directory.
                    File.Copy( texturePath, newPath, true );
                    _textureMapping[texturePath] = newPath;
                }
            }
            catch ( Exception ex )
            {
                log.Error( "Could not initialize FbmTextureHandler: ", ex );
            }
        }

        /// <summary>
        /// Falls back to the given name when the map is empty or has no non-empty entry for it.
        /// </summary>
        public static string MapTexture( string filename )
        {
            if ( HasAnyTextures )
            {
                var texture = GetTexture( filename );
                if ( !String.IsNullOrEmpty( texture ) )
                {
                    return texture;
                }
            }

            return filename;
        }

        private static bool HasAnyTextures => _textureMapping.Count > 0;

        private static bool IsFbxFile( string filename ) => filename?.EndsWith(".fbx", StringComparison.OrdinalIgnoreCase) ?? false;

        private static string GetTexture( string filename )
        {
            string newFilename;
            _textureMapping.TryGetValue( filename, out newFilename );
            return newFilename;
        }
    }
}
