/*
 * Produces the outputs of the panorama turntable HTML capture mode. CreateWebPage unpacks an
 * embedded web template into the job folder and fills its placeholders.
 * Platform.GenerateDsxmMetadata writes 25D_asset.json, which lists the orbit images and their
 * neighbour transitions. Platform.GenerateDsxm packs those images, that JSON, an embedded manifest
 * and an optional thumbnail into a .dsxm package. The metadata must exist before GenerateDsxm
 * runs, because GenerateDsxm opens the JSON and fails without it; both steps read the images from
 * Data/images and return early when their output file already exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Newtonsoft.Json;

namespace Daldarix.Rendering.RenderExecutors.Helpers
{
    using System.Globalization;
    using Common.Base.General;
    using Common.Base.Types;
    using RenderOutputWebResources;

    public static class RenderVrHelper
    {
        /// <summary>
        /// File name that IsPanoTurntableHtml compares against, ignoring case.
        /// </summary>
        public const string HtmlName = "Open.html";

        /// <summary>
        /// Returns false for every other capture mode and when the template unpacks to an empty
        /// path; otherwise it copies the whole template to path, rewrites two files with the
        /// placeholders filled and then deletes the unpacked template folder.
        /// </summary>
        public static bool CreateWebPage(string path, IRenderOutputSettings renderOutputSettings)
        {
            // HTML related things
            if (renderOutputSettings.CaptureMode != RenderOutputCaptureMode.PanoTurntableHtml)
            {
                return false;
            }

            var folder = LoadTemplate();
            if (string.IsNullOrEmpty(folder))
            {
                return false;
            }

            FileHelpers.CopyDirectory(folder, path);

            // Keys are matched as literal text, and the counts are formatted with the invariant
            // culture so the numbers written into the page do not depend on the machine's regional
            // settings.
            var dict = new Dictionary<string, string>
            {
                { "$(ProjectName)", renderOutputSettings.ProjectName },
                {
                    "$(NumOrbitalImages)",
                    renderOutputSettings.InteractiveSettings.NumImagesPerOrbit.ToString(CultureInfo.InvariantCulture)
                },
                { "$(NumOrbits)", renderOutputSettings.InteractiveSettings.NumOrbits.ToString(CultureInfo.InvariantCulture) },
                { "$(ImageFileExt)", renderOutputSettings.MediaSettings.ImageFormat.GetExtension() }
            };

            // Reads each file from the unpacked template and overwrites the copy under path, so
            // the directory copy must run first.
            ReplaceDefinitions(folder, path, Path.Combine("Data", "index.html"), dict);
            ReplaceDefinitions(folder, path, Path.Combine("Data", "js", "threesixty.js"), dict);

            Directory.Delete(folder, true);
            return true;
        }

        public static bool IsPanoTurntableHtml(string filePath)
        {
            return (Path.GetFileName(filePath)).Equals(HtmlName, StringComparison.InvariantCultureIgnoreCase);
        }

        private static string LoadTemplate()
        {
            return FileHelpers.UnzipResource("Custom360", RenderExecutorResources.Custom360Zip);
        }

        /// <summary>
        /// path is relative and is joined to both roots: the template file is read from
        /// webpageTemplate and the result is written to the same relative place under
        /// jobOutputPath. Replacements run in dictionary order on the text produced so far, so a
        /// value that contains a key processed later gets replaced as well.
        /// </summary>
        public static void ReplaceDefinitions(string webpageTemplate, string jobOutputPath, string path,
            Dictionary<string, string> definitions)
        {
            jobOutputPath = LongFile.ExtendPathIfNeeded(jobOutputPath);
            path = LongFile.ExtendPathIfNeeded(path);
            using (var sr = new StreamReader(Path.Combine(webpageTemplate, path)))
            {
                var output = sr.ReadToEnd();
                foreach (var definition in definitions)
                {
                    output = output.Replace(definition.Key, definition.Value);
                }

                using (var outfile = new StreamWriter(Path.Combine(jobOutputPath, path)))
                {
                    outfile.Write(output);
                }
            }
        }

        public static class Platform
        {
            /// <summary>
            /// Returns false for other capture modes and when Data/images is empty, and returns
            /// true without writing anything when 25D_asset.json already exists.
            /// </summary>
            public static bool GenerateDsxmMetadata(string path, IRenderOutputSettings renderOutputSettings)
            {
                if (renderOutputSettings.CaptureMode != RenderOutputCaptureMode.PanoTurntableHtml)
                {
                    return false;
                }

                if (File.Exists(Get25DAssetJsonPath(path)))
                {
                    return true;
                }

                var dsxm = new Exchange._3DExperience.Dsxm();
                // The casts drop any fractional part, so a reference width of 1920.7 becomes 1920.
                dsxm.meta.stillResolution.width = (int)renderOutputSettings.SizeSettings.ReferenceWidthPixels;
                dsxm.meta.stillResolution.height = (int)renderOutputSettings.SizeSettings.ReferenceHeightPixels;

                var dataImages = GetDataImages(path);
                if (dataImages.Length == 0)
                {
                    return false;
                }

                // One state per orbit position, taken from the first NumImagesPerOrbit files in
                // the order Directory.GetFiles returns them.
                for (int i = 0; i < renderOutputSettings.InteractiveSettings.NumImagesPerOrbit; i++)
                {
                    var stateInner = Path.GetFileName(dataImages[i]);
                    var state = new List<string> { stateInner };
                    dsxm.asset.states.Add(state);
                    // _0 points to the next image and _1 to the previous one, both wrapped into
                    // the range 0 to count - 1; with 36 images, i = 0 gives _0 = 1 and _1 = -1 +
                    // 36 = 35, and i = 35 gives _0 = 36 - 36 = 0 and _1 = 34.
                    var transition = new Exchange._3DExperience.Dsxm.Asset.Transition { _0 = i + 1, _1 = i - 1 };
                    var maxIndex = (int)renderOutputSettings.InteractiveSettings.NumImagesPerOrbit - 1;
                    if (transition._0 < 0)
                    {
                        transition._0 += (int)renderOutputSettings.InteractiveSettings.NumImagesPerOrbit;
                    }
                    else if (transition._0 > maxIndex)
                    {
                        transition._0 -= (int)renderOutputSettings.InteractiveSettings.NumImagesPerOrbit;
                    }

                    if (transition._1 < 0)
                    {
                        transition._1 += (int)renderOutputSettings.InteractiveSettings.NumImagesPerOrbit;
                    }
                    else if (transition._1 > maxIndex)
                    {
                        transition._1 -= (int)renderOutputSettings.InteractiveSettings.NumImagesPerOrbit;
                    }

                    dsxm.asset.transitions.Add(transition);
                }

                var json = JsonConvert.SerializeObject(dsxm);
                File.WriteAllText(Get25DAssetJsonPath(path), json);
                return true;
            }

            /// <summary>
            /// The package is named after its folder, so a job folder named Car produces
            /// Car/Car.dsxm; an existing package is returned unchanged.
            /// </summary>
            public static string GenerateDsxm(string directory)
            {
                var dsxmPath = Path.Combine(directory, new DirectoryInfo(directory).Name + ".dsxm");
                if (File.Exists(dsxmPath))
                {
                    return dsxmPath;
                }

                var thumbnail = GetThumbnailPath(directory);
                // GetThumbnailPath returns an empty string when no thumbnail file is present.
                var thumbnailExists = !string.IsNullOrEmpty(thumbnail);

                // FileMode.Create truncates the package first. If an exception is thrown inside
                // this block, the partial .dsxm is deleted so that a later call builds it again.
                try
                {
                using (var package = Package.Open(dsxmPath, FileMode.Create))
                {
                    var dataImages = GetDataImages(directory);
                    if (dataImages.Length == 0)
                    {
                        // Thrown inside the try, so the empty package is deleted before the
                        // exception propagates.
                        throw new Exception("No asset images found");
                    }

                    // 2.) put in images
                    foreach (var dataImage in dataImages)
                    {
                        using (var fileStream = File.OpenRead(dataImage))
                        {
                            // Each part is stored at the package root under the source file's
                            // name, whatever folder the file came from.
                            fileStream.WriteStreamToStream(GetPartStream(package, dataImage));
                        }
                    }

                    // 3.) put data section in
                    var jsonPath = Get25DAssetJsonPath(directory);
                    // FileMode.Open throws when GenerateDsxmMetadata has not written the JSON yet;
                    // the catch then removes the partial package.
                    using (var fileStream = File.Open(jsonPath, FileMode.Open))
                    {
                        fileStream.WriteStreamToStream(GetPartStream(package, jsonPath));
                    }

                    // 4.) put in manifest.json file
                    RenderExecutorResources.DsxmManifest.WriteStreamToStream(
                        GetPartStream(package, new Uri("/manifest.json", UriKind.Relative)));

                    // 5.) also add the thumbnail if a thumbnail file is there
                    if (thumbnailExists)
                    {
                        using (var fileStream = File.Open(thumbnail, FileMode.Open))
                        {
                            fileStream.WriteStreamToStream(GetPartStream(package, thumbnail));
                        }
                    }
                }
                }
                catch
                {
                    File.Delete(dsxmPath);
                    throw;
                }

                if (string.IsNullOrEmpty(dsxmPath))
                {
                    throw new Exception("Unknown error in .dsxm generation");
                }

                return dsxmPath;
            }

            static string GetDataImagesPath(string directory)
            {
                return Path.Combine(directory, "Data", "images");
            }

            static string[] GetDataImages(string directory)
            {
                return Directory.GetFiles(GetDataImagesPath(directory));
            }

            public static string Get25DAssetJsonPath(string directory)
            {
                return Path.Combine(directory, "25D_asset.json");
            }

            /// <summary>
            /// Picks the first top-level file whose name starts with "thumbnail", in the order
            /// GetFiles returns them, or an empty string when there is none.
            /// </summary>
            public static string GetThumbnailPath(string directory)
            {
                var directoryInfo = new DirectoryInfo(directory);
                var files = directoryInfo.GetFiles("thumbnail*", SearchOption.TopDirectoryOnly);
                var fileInfo = files?.FirstOrDefault();
                return fileInfo == null ? "" : fileInfo.FullName;
            }

            static Stream GetPartStream(Package package, string filePath)
            {
                // For example, Data/images/img01.png becomes the part /img01.png.
                var puri = new Uri("/" + Path.GetFileName(filePath), UriKind.Relative);
                return GetPartStream(package, puri);
            }

            static Stream GetPartStream(Package package, Uri uri)
            {
                // Creates an uncompressed part with an empty content type and returns its stream
                // for the caller to fill.
                var relURI = PackUriHelper.CreatePartUri(uri);
                var part = package.CreatePart(relURI, "", CompressionOption.NotCompressed);
                return part.GetStream();
            }
        }
    }
}
