/*
 * Builds the XML documents and headers used to upload a project's files. GenerateManifest walks a
 * directory's top-level files and everything under its Assets subfolder, hashing each with MD5 and
 * naming it by its path relative to the root via RelativizeFilePathFromRoot. The upload document
 * builders share GetUploadDoc for the common fields, then append a job or session id. Every
 * document and header set carries the local directory separator, because the relative paths use
 * it.
 */
#region Required Namespaces

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using MindTouch.Dream;
using MindTouch.Xml;

#endregion

namespace Daldarix.Cloud.Common
{
    public static class UploadEngine
    {
        #region Private Variables

        /// <summary>
        /// Set once by the static constructor, so every document built here sends the same
        /// invariant-culture string.
        /// </summary>
        private static readonly string DirectorySeparator;

        #endregion

        #region Constructors

        static UploadEngine()
        {
            DirectorySeparator = Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns null instead of throwing when the directory is missing or any listed I/O, path
        /// or security exception occurs. A missing Assets subfolder makes Directory.GetFiles throw
        /// an IOException, so it also yields null.
        /// </summary>
        public static XDoc GenerateManifest(string directoryPath)
        {
            try
            {
                string fullDir = Path.GetFullPath(directoryPath);
                if(Directory.Exists(fullDir))
                {
                    // Only the root level is read here, while Assets is searched recursively; the
                    // two sets cannot overlap, so file-count equals the number of hashed entries.
                    string[] files = Directory.GetFiles(fullDir, "*.*", SearchOption.TopDirectoryOnly);
                    string[] assetFiles = Directory.GetFiles(Path.Combine(fullDir, "Assets"), "*.*", SearchOption.AllDirectories);
                    XDoc manifestDoc = new XDoc("manifest");
                    manifestDoc.Start("directory-seperator-char");
                    manifestDoc.Value(DirectorySeparator);
                    manifestDoc.End();
                    manifestDoc.Start("file-count");
                    manifestDoc.Value(files.Length + assetFiles.Length);
                    manifestDoc.End();
                    manifestDoc.Start("file-hashes");

                    MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();
                    foreach(var file in files.Union(assetFiles))
                    {
                        var fileBytes = File.ReadAllBytes(file);
                        byte[] fileHash;
                        // A hashing failure is logged and rethrown; if it is one of the exception
                        // types caught below, the whole manifest becomes null.
                        try
                        {
                            fileHash = md5Provider.ComputeHash(fileBytes);
                        } catch(Exception e)
                        {
                            Console.WriteLine(e);
                            throw;
                        }

                        manifestDoc.Start("file-hash");
                        // Relativized against the full path, so a relative argument also works.
                        manifestDoc.Attr("file-name", RelativizeFilePathFromRoot(file, fullDir));
                        manifestDoc.Value(fileHash);
                        manifestDoc.End();
                    } // foreach

                    manifestDoc.End();

                    return manifestDoc;
                }
            } catch(ArgumentException)
            {
                return null;
            } catch(IOException)
            {
                return null;
            } catch(SecurityException)
            {
                return null;
            } catch(NotSupportedException)
            {
                return null;
            } catch(UnauthorizedAccessException)
            {
                return null;
            } catch(ObjectDisposedException)
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Throws if either argument is null or empty, or if the two are equal. Otherwise it takes
        /// the text after the match reported by IndexOfInvariantIgnoreCase and trims separators
        /// from both ends. For example, "C:\proj\Assets\a.png" against "C:\proj", matched at index
        /// 0, gives "Assets\a.png".
        /// </summary>
        public static string RelativizeFilePathFromRoot(string fullPathToRelativize, string relativeToThisDir)
        {
            if(string.IsNullOrEmpty(fullPathToRelativize))
                throw new ArgumentNullException("fullPathToRelativize");

            if(string.IsNullOrEmpty(relativeToThisDir))
                throw new ArgumentNullException("relativeToThisDir");

            if(fullPathToRelativize.Equals(relativeToThisDir))
                throw new ArgumentException("fullPathToRelativize and relativeToThiDir params must differ");

            int indexOfDirInFile = fullPathToRelativize.IndexOfInvariantIgnoreCase(relativeToThisDir);

            string relativePath = fullPathToRelativize.Substring(indexOfDirInFile + relativeToThisDir.Length).TrimStart(Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);

            return relativePath;
        }

        /// <summary>
        /// Holds the fields shared by job and session uploads. Callers append their own id element
        /// after these, so the id always comes last.
        /// </summary>
        private static XDoc GetUploadDoc(string userId, string projectName, string filePath, byte[] fileBytes)
        {
            XDoc doc = new XDoc("upload");
            doc.Start("user-id");
            doc.Value(userId);
            doc.End();
            doc.Start("project-name");
            doc.Value(projectName);
            doc.End();
            doc.Start("directory-seperator-char");
            doc.Value(DirectorySeparator);
            doc.End();
            doc.Start("path");
            doc.Value(filePath);
            doc.End();
            doc.Start("file-bytes");
            doc.Value(fileBytes);
            doc.End();
            return doc;
        }

        public static XDoc GetJobUploadDoc(string userId, string projectName, Guid jobId, string filePath, byte[] fileBytes)
        {
            var doc = GetUploadDoc(userId, projectName, filePath, fileBytes);
            doc.Start("job-id");
            doc.Value(jobId.ToString());
            doc.End();
            return doc;
        }

        /// <summary>
        /// Differs from the byte uploads: it sends a file-reference string instead of file-bytes,
        /// and the job-id comes before the separator and path.
        /// </summary>
        public static XDoc GetReferenceUploadDoc(string userId, string projectName, Guid jobId, string filePath, string fileReference)
        {
            XDoc doc = new XDoc("uploadReference");
            doc.Start("user-id");
            doc.Value(userId);
            doc.End();
            doc.Start("project-name");
            doc.Value(projectName);
            doc.End();
            doc.Start("job-id");
            doc.Value(jobId.ToString());
            doc.End();
            doc.Start("directory-seperator-char");
            doc.Value(DirectorySeparator);
            doc.End();
            doc.Start("path");
            doc.Value(filePath);
            doc.End();
            doc.Start("file-reference");
            doc.Value(fileReference);
            doc.End();
            return doc;
        }

        public static XDoc GetSessionUploadDoc(string userId, string projectName, Guid sessionId, string filePath, byte[] fileBytes)
        {
            var doc = GetUploadDoc(userId, projectName, filePath, fileBytes);
            doc.Start("session-id");
            doc.Value(sessionId.ToString());
            doc.End();
            return doc;
        }

        /// <summary>
        /// Carries the same metadata as a session upload document, but as request headers; no file
        /// bytes are included.
        /// </summary>
        public static DreamHeaders GetUploadHeaders(string userName, string projectName, Guid sessionId, string relativePathFromRoot)
        {
            DreamHeaders headers = new DreamHeaders();
            headers.Add("user-name", userName);
            headers.Add("project-name", projectName);
            headers.Add("session-id", sessionId.ToString());
            headers.Add("file-path", relativePathFromRoot);
            headers.Add("directory-seperator-char", DirectorySeparator);

            return headers;
        }

        #endregion
    }
}
