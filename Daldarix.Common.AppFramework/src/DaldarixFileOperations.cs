/*
 * Classifies file paths by extension for lights, projects, materials, cameras, hot keys and swatch
 * palettes, and pulls a preview image out of zip-based package files. Each extension check takes
 * the path's extension with its leading dot, lowers it, and looks it up in the matching list or
 * constant; the combined package check accepts any project, material or camera extension.
 * ExtractThumbnail first tests the zip signature, then opens the file as an Open Packaging
 * Conventions package and decodes the first PNG thumbnail it can, giving null on any failure.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows.Media.Imaging;

using Daldarix.Common.Base.General;
#endregion Using Directives

namespace Daldarix.Common.AppFramework
{
    public static class DaldarixFileOperations
    {
        //--- Lights
        public static readonly List<string> LIGHT_FILE_EXTENSIONS = new List<string>()
        {
            ".ies",
        };
        /// <summary>
        /// Default extensions are stored without the leading dot, unlike the lists used for
        /// matching, so they cannot be passed straight to the list lookups.
        /// </summary>
        public static readonly string LIGHT_FILE_DEFAULT_EXTENSION = "ies";

        //--- Projects
        public static readonly string PROJECT_UNSUPPORTED_FILE_EXTENSION = ".bif";
        /// <summary>
        /// ".bif" is in this list as well as being the unsupported extension, so the project check
        /// below returns true for .bif files; telling them apart needs a separate comparison with
        /// the unsupported constant.
        /// </summary>
        public static readonly List<string> PROJECT_FILE_EXTENSIONS = new List<string>() { ".bif", ".svpj" };
        public static readonly string PROJECT_DEFAULT_FILE_EXTENSION = "svpj";

        //--- Materials
        public static readonly List<string> MATERIAL_FILE_EXTENSIONS = new List<string>() { ".bmf", ".svap", ".mdl", ".mi", ".axf" };
        /// <summary>
        /// Same as the material list plus .3dx and .dspbr; the package checks in this class consult
        /// only the shorter list.
        /// </summary>
        public static readonly List<string> MATERIAL_FILE_EXTENSIONS_DEBUG = new List<string>() { ".bmf", ".svap", ".mdl", ".mi", ".3dx", ".axf", ".dspbr" };
        public static readonly string MATERIAL_DEFAULT_FILE_EXTENSION = "svap";
        public static readonly string MDL_MATERIAL_FILE_EXTENSION = "mdl";

        //--- Cameras
        public static readonly List<string> CAMERA_FILE_EXTENSIONS = new List<string>() { ".bcf", ".svcm" };
        public static readonly string CAMERA_DEFAULT_FILE_EXTENSION = "svcm";

        //--- Hot Keys
        public static readonly string HOTKEY_FILE_EXTENSION = ".xml";

        //--- Swatch Palettes
        public static readonly List<string> SWATCH_PALETTE_FILE_EXTENSIONS = new List<string>() { ".aco", ".css", ".html", ".svg", ".sldclr" };
        public static readonly string SWATCH_PALETTE_DEFAULT_FILE_EXTENSION = "sldclr";

        //--- Sunlight Information
        public static readonly string SUNLIGHT_INFO_DEFAULT_FILE_EXTENSION = "csv";

        public static bool ContainsDaldarixProjectPackageFileExtension(string filePath)
        {
            // Path.GetExtension keeps the dot, so "Scene.SVPJ" yields ".svpj" and matches; a path
            // without an extension yields an empty string, which no list contains.
            string       fileExt = Path.GetExtension( filePath ).ToLowerInvariant();
            return PROJECT_FILE_EXTENSIONS.Contains( fileExt );
        }

        public static bool ContainsDaldarixMaterialPackageFileExtension(string filePath)
        {
            string       fileExt = Path.GetExtension( filePath ).ToLowerInvariant();
            return MATERIAL_FILE_EXTENSIONS.Contains( fileExt );
        }

        public static bool ContainsDaldarixCameraPackageFileExtension(string filePath)
        {
            string       fileExt = Path.GetExtension( filePath ).ToLowerInvariant();
            return CAMERA_FILE_EXTENSIONS.Contains( fileExt );
        }

        public static bool ContainsDaldarixPackageFileExtension(string filePath)
        {
            return ((DaldarixFileOperations.ContainsDaldarixProjectPackageFileExtension(filePath)) 
                    || (DaldarixFileOperations.ContainsDaldarixMaterialPackageFileExtension(filePath)) 
                    || (DaldarixFileOperations.ContainsDaldarixCameraPackageFileExtension(filePath)));
        }

        public static bool ContainsDaldarixHotKeyFileExtension(string filePath)
        {
            string       fileExt = Path.GetExtension( filePath ).ToLowerInvariant();
            // string.Equals is ordinal and case-sensitive, but both sides are lower case here, so
            // "keys.XML" still matches.
            return string.Equals( HOTKEY_FILE_EXTENSION, fileExt );
        }

        public static BitmapSource ExtractThumbnail(string filePath)
        {
            try
            {
                if( File.Exists( filePath ) )
                {
                    // The file is opened only to sniff its header and is closed again before
                    // Package.Open reopens it; a non-zip file returns null without raising an
                    // exception.
                    using( FileStream fileStream = File.OpenRead( filePath ) )
                    {
                        if( !StreamOperations.IsStreamZipFile( fileStream ) )
                        {
                            return null;
                        }
                    }

                    using (var package = Package.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        foreach (PackageRelationship relationship in package.GetRelationshipsByType("Thumbnail"))
                        {
                            // Relationship targets may be relative; resolving them against the
                            // package root "/" gives the absolute part URI that GetPart expects.
                            Uri packPartUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relationship.TargetUri);

                            using (Stream stream = package.GetPart(packPartUri).GetStream())
                            {
                                try
                                {
                                    // BitmapCacheOption.OnLoad decodes all pixels now, so the
                                    // returned frame stays usable after the stream and package are
                                    // disposed. A part that is not a valid PNG throws
                                    // FileFormatException, which is swallowed so the loop tries
                                    // the next thumbnail relationship.
                                    var source = new PngBitmapDecoder(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                                    if (source.Frames.Count > 0)
                                    {
                                        return source.Frames[0];
                                    }
                                }
                                catch (FileFormatException)
                                {
                                    // Just ignore the error
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // No thumbnail found
            return null;
        }

        public static bool ContainsIesFileExtension(string pathIn)
        {
            // Unlike the other checks, this matches ".ies" anywhere in the lowered path, not only
            // at the end, so "lamp.ies.bak" or a file inside a folder named "x.ies" also returns
            // true.
            return pathIn.ToLower().Contains(".ies");
        }

    }
}
