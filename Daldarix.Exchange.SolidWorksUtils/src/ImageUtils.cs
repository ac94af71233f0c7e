/*
 * Resolves a texture path recorded in SolidWorks metadata to a file Uri by trying locations in a
 * fixed order: the literal path, the installation's data\Images tree, the shaders folder, the
 * dspbr textures folder, a file next to the model, and finally a Uri built from the directory of
 * fileName. TryResolveOrExtractImage wraps that chain. When the resolved Uri points at no existing
 * file, or nothing resolved and the accessor's ExtractBeforeResolve returns true, it pulls the
 * bytes through IUserTextureImageAccessor, writes them to a temp file and resolves that file
 * again. Exceptions are swallowed throughout, so failure shows up only as a null Uri or false.
 */
using System;
using System.IO;
using System.Linq;
using Daldarix.Common.Base.General;

namespace Daldarix.Exchange.SolidWorksUtils
{
    public static class ImageUtils
    {
        /// <summary>
        /// Read once and shared by every IsValidPath call.
        /// </summary>
        private static readonly char[] InvalidPathChars = Path.GetInvalidPathChars();

        /// <summary>
        /// Checks characters only and never touches the disk, so a true result does not mean the
        /// file exists.
        /// </summary>
        public static bool IsValidPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;

            foreach (char c in path)
            {
                foreach (char invalid in InvalidPathChars)
                {
                    if (c == invalid)
                        return false;
                }
            }
            return true;
        }

        public static Uri TryResolveImage(string originalPath, string fileName, string solidWorksInstallationDir, bool isShaderTexture, string currentModelPath = null)
        {
            if (string.IsNullOrWhiteSpace(originalPath))
                return null;

            try
            {
                // 1. Try literal path from SolidWorks metadata
                if (IsValidPath(originalPath) && File.Exists(originalPath))
                {
                    return new Uri(originalPath);
                }

                if (!string.IsNullOrEmpty(solidWorksInstallationDir))
                {
                    // Handle <SystemTexture>\Images\ prefix replacement
                    int idxST = originalPath.IndexOf("<SystemTexture>\\Images\\", StringComparison.OrdinalIgnoreCase);
                    // If the marker prefix is absent, the looser "data\Images\" and then "Images\"
                    // matches are tried, so paths saved on another machine still map into this
                    // installation.
                    if (idxST < 0) idxST = originalPath.IndexOf("data\\Images\\", StringComparison.OrdinalIgnoreCase);
                    if (idxST < 0) idxST = originalPath.IndexOf("Images\\", StringComparison.OrdinalIgnoreCase);

                    if (idxST >= 0)
                    {
                        // For example, "C:\old\data\Images\textures\wood.png" matches at
                        // "data\Images\", the inner search keeps "Images\textures\wood.png", and
                        // the candidate becomes "<install>\data\Images\textures\wood.png".
                        string subpath = originalPath.Substring(idxST);
                        int idxStandImages = subpath.IndexOf("Images\\", StringComparison.OrdinalIgnoreCase);
                        if (idxStandImages >= 0)
                        {
                            string relativeImages = subpath.Substring(idxStandImages);
                            string stPath = Path.Combine(solidWorksInstallationDir, "data", relativeImages);
                            if (File.Exists(stPath))
                            {
                                return new Uri(stPath);
                            }
                        }
                    }

                    // 2. Shader Texture check
                    if (isShaderTexture)
                    {
                        // Shader textures are looked up under data\images\shaders with the stored
                        // path appended, so a relative name such as "brushed.png" lands inside
                        // that folder.
                        string shaderPath = Path.Combine(solidWorksInstallationDir, "data", "images", "shaders", originalPath);
                        if (File.Exists(shaderPath))
                        {
                            return new Uri(shaderPath);
                        }
                    }

                    // 3. DSPBR Texture check
                    int lastSlash = originalPath.LastIndexOf('/');
                    // Splits only on '/', so "textures/metal.png" gives "metal.png", while a path
                    // without '/' is used whole.
                    string texFileName = lastSlash >= 0 ? originalPath.Substring(lastSlash + 1) : originalPath;
                    string dspbrPath = Path.Combine(solidWorksInstallationDir, "data", "dspbr", "textures", texFileName);
                    if (File.Exists(dspbrPath))
                    {
                        return new Uri(dspbrPath);
                    }
                }

                // 4. Try loading local file relative to model
                if (!string.IsNullOrEmpty(currentModelPath))
                {
                    // Uses fileName rather than originalPath, so this step finds the file only
                    // when fileName names the texture relative to the model's folder.
                    string modelRelative = Path.Combine(Path.GetDirectoryName(currentModelPath), fileName);
                    if (File.Exists(modelRelative))
                    {
                        return new Uri(modelRelative);
                    }
                }

                // 5. Fallback: strip invalid characters and create relative Uri
                string cleanPath = originalPath;
                if (cleanPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                {
                    // Keeps the tail from the last separator onward; Path.GetFileName below
                    // reduces it to the bare name either way.
                    cleanPath = cleanPath.Substring(cleanPath.LastIndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }));
                }

                // The directory comes from fileName, so "C:\out\scene.xml" with "D:\tex\wood.png"
                // yields "C:\out\wood.png" whether or not that file exists; with no directory in
                // fileName the method returns null.
                string modelDir = Path.GetDirectoryName(fileName);
                if (!string.IsNullOrEmpty(modelDir))
                {
                    return new Uri(Path.Combine(modelDir, Path.GetFileName(cleanPath)));
                }
            }
            catch (Exception)
            {
                // Ignore resolution exceptions, fallback to null
            }

            // Reached when no step produced a Uri or when any step threw.
            return null;
        }

        // Combined helper for callers needing extraction logic
        public static Uri TryResolveOrExtractImage(string originalPath, string fileName, string solidWorksInstallationDir, bool isShaderTexture, IUserTextureImageAccessor userTextureImageAccessor, string currentModelPath = null)
        {
            // The model path is passed on here, so the model-relative lookup in step 4 also
            // runs from this helper.
            Uri uri = TryResolveImage(originalPath, fileName, solidWorksInstallationDir, isShaderTexture, currentModelPath);
            string resolvedPath = string.Empty;
            if (uri != null)
                resolvedPath = uri.LocalPath;

            if (!string.IsNullOrEmpty(resolvedPath) || (userTextureImageAccessor != null && userTextureImageAccessor.ExtractBeforeResolve()))
            {
                // With an empty resolved path, File.Exists is false and the accessor is asked for
                // the original path; extraction only happens when no file exists at the resolved path.
                if (!File.Exists(resolvedPath) && ExtractImageFromSolidWorksFile(string.IsNullOrEmpty(resolvedPath) ? originalPath : resolvedPath, userTextureImageAccessor, out string extractedPath))
                {
                    // The temp file now exists, so step 1 returns it directly; the shader flag and
                    // model path are not needed.
                    uri = TryResolveImage(extractedPath, fileName, solidWorksInstallationDir, false);
                }
            }

            // If extraction did not happen or failed, the first resolution result is returned
            // unchanged, possibly null.
            return uri;
        }

        /// <summary>
        /// Returns false with an empty outPath when the accessor is null, returns no bytes, or any
        /// read or write throws.
        /// </summary>
        public static bool ExtractImageFromSolidWorksFile(string imagePath, IUserTextureImageAccessor userTextureImageAccessor, out string outPath)
        {
            outPath = string.Empty;
            bool success = false;
            try
            {
                if (userTextureImageAccessor != null)
                {
                    byte[] imageBytes = userTextureImageAccessor.GetTextureImage(imagePath);
                    if (imageBytes != null)
                    {
                        // The written file keeps the original file name under the path from
                        // GenerateTempPath.
                        outPath = Path.Combine(new TempDirectoryManager().GenerateTempPath(), Path.GetFileName(imagePath));
                        File.WriteAllBytes(outPath, imageBytes);
                        success = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return success;
        }
    }
}
