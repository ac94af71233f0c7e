/*
 * Finds a project's Guid inside its XML and builds the legacy asset folder paths that sit beside a
 * project file. The folder name combines the project file name with its Guid, so two projects with
 * the same file name get separate folders.
 */
using System;
using System.IO;
using System.Text;

namespace Daldarix.Common.Project.Project
{
    public static class ProjectFileHelpers
    {
        /// <summary>
        /// Reads at most the next 4096 bytes as UTF-8, finds the first &lt;DocumentGuid&gt; tag and
        /// parses the 36 characters after it. It returns Guid.Empty when the tag is not in that
        /// window, and restores the stream position in every case, even when parsing throws.
        /// </summary>
        public static Guid DetermineProjectGuid( Stream projectXmlStream)
        {
            // Remember the initial position.
            long initPos = projectXmlStream.Position;

            try
            {
                // Read in up to 4K of the document.
                Byte[] probeBytes = new Byte[Math.Min(projectXmlStream.Length - projectXmlStream.Position, 4096)];
                projectXmlStream.Read(probeBytes, 0, probeBytes.Length);

                // Search the probed bytes for the document guid.
                String probeXml = Encoding.UTF8.GetString(probeBytes);
                int iDocPos = probeXml.IndexOf("<DocumentGuid>");
                if (iDocPos < 0)
                    return Guid.Empty;

                // Return the document guid.
                return new Guid(probeXml.Substring(iDocPos + "<DocumentGuid>".Length, 36));
            }
            finally
            {
                // Restore stream position.
                projectXmlStream.Position = initPos;
            }
        }

        /// <summary>
        /// For example, dir/a.prj with Guid g gives dir/[Assets for 'a.prj' (g)].
        /// </summary>
        public static string GetLegacyProjectAssetsSubdirectoryName( string projectFilePath, Guid  projectGuid)
        {
            return Path.Combine(Path.GetDirectoryName(projectFilePath),
                String.Format("[Assets for '{0}' ({1})]", Path.GetFileName(projectFilePath), projectGuid));
        }

        public static string GetLegacyMdlAssetsSubdirectoryName(string projectFilePath)
        {
            return Path.Combine(projectFilePath, "MdlStorage");
        }

        /// <summary>
        /// Reads the Guid from the file itself. A missing file, or any exception while reading or
        /// parsing, yields String.Empty instead of throwing.
        /// </summary>
        public static string GetLegacyProjectAssetsSubdirectoryName(string projectFilePath)
        {
            try
            {
                if (!File.Exists(projectFilePath))
                    return String.Empty;

                using (FileStream encFileStream = File.OpenRead(projectFilePath))
                {
                    Guid projectGuid = DetermineProjectGuid(encFileStream);

                    return Path.Combine(Path.GetDirectoryName(projectFilePath),
                        String.Format("[Assets for '{0}' ({1})]", Path.GetFileName(projectFilePath), projectGuid));
                }
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }
    }
}
