using Daldarix.Cloud.Common.Server.Properties;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Business;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.PathSettings;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Common.Interfaces.System;
using Daldarix.RenderOutputSettings.Settings;
using MindTouch.Dream;
using MindTouch.Xml;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Daldarix.Cloud.Common.Server
{
    public class StorageEngine : IDisposable
    {
        #region Local Implementation variables
        private readonly MD5CryptoServiceProvider crypto = new MD5CryptoServiceProvider();
        private readonly Dictionary<Guid, Dictionary<string,byte[]>> missingFilesPerJob = new Dictionary<Guid,Dictionary<string,byte[]>>();
        #endregion
        #region Statics
        private static readonly ILog log = LogManager.GetLogger();

        private static readonly XmlSerializer RenderOutputSettingsSerializer = new XmlSerializer(typeof(RenderOutputSettings.Settings.RenderOutputSettings));
        private static readonly XmlSerializer DeviceConfigurationSerializer = new XmlSerializer(typeof(RenderDeviceConfiguration));
        private const string MANIFEST_FILENAME = "manifest.xml";
        private const string RENDER_DEFINITION_FILENAME = "renderdefinition.xml";
        private const string DEVICE_CONFIGURATION_FILENAME = "deviceconfiguration.xml";
        private const string JOB_INFO_FILENAME = "jobinfo.xml";
        static internal readonly string BasePath;
        #endregion

        #region Statics
        private static readonly Random random;

        static StorageEngine()
        {
            random = new Random();

            var basePathElement = ProductSettingsExtensions.LoadConfiguration("VelroRo.Queue.Server")?.Descendants("setting").Where(s => s.FirstAttribute.Value.Equals("StorageEngineBasePath")).FirstOrDefault();
            if (basePathElement == null)
            {
                BasePath = Settings.Default.StorageEngineBasePath;
            }
            else
            {
                BasePath = basePathElement.Value;
            }

            string adminPath = GetAdminPath();
            try
            {
                // Grant the account the server runs as full control on the Admin directory
                DirectoryInfo dirInfo = new DirectoryInfo(adminPath);
                DirectorySecurity dirSecurity = dirInfo.GetAccessControl();
                var serverAccountId = WindowsIdentity.GetCurrent().User;
                dirSecurity.SetAccessRule(new FileSystemAccessRule(
                    serverAccountId,
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));
                dirInfo.SetAccessControl(dirSecurity);

                foreach (var file in dirInfo.EnumerateFiles())
                {
                    FileSecurity fileAcl = file.GetAccessControl();
                    fileAcl.SetAccessRuleProtection(false, false);
                    file.SetAccessControl(fileAcl);
                }
            }
            catch (Exception ex)
            {
                log.Warn("Couldn't set access permissions on directory \"" + adminPath + "\"", ex);
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Creates a new jobId guid and associates it with the supplied parameters.
        /// </summary>
        /// <param name="userName">Logged in username.</param>
        /// <param name="projectName">Project of the submitted job.</param>
        /// <param name="manifest">XDoc containing the named manifest file.</param>
        /// <param name="renderOutputSettings">RenderOutputSettings associated with the submitted job.</param>
        /// <param name="deviceConfiguration">RenderDeviceConfiguration for the submitted job.</param>
        /// <returns>JobInfo object.</returns>
        public JobInfo AddJob(string userName, string projectName, XDoc manifest, IRenderOutputSettings renderOutputSettings, RenderDeviceConfiguration deviceConfiguration, Guid vizGuid)
        {
            Guid jobId = vizGuid;
            CreateJobDirectories(userName, projectName, jobId);
            SaveRenderDefinitionAndDeviceConfiguration(userName, projectName, jobId, renderOutputSettings, deviceConfiguration);
            SaveManifest(userName, projectName, jobId, manifest);
            var projectHashFiles = GetProjectHashFiles(userName, projectName);
            var missingFilesList = GenerateMissingFilesList(manifest, projectHashFiles);
            this.missingFilesPerJob[jobId] = missingFilesList;
            return new JobInfo
            {
                JobId = jobId,
                JobStatus = JobStatus.WaitingForFiles,
                UserName = userName,
                ProjectName = projectName,
                RenderOutputSettings = renderOutputSettings,
                DeviceConfiguration = deviceConfiguration,
                LastStepCompleted = WorkFlowStep.NotStarted,
                OriginalSubmissionDate = DateTime.UtcNow,
            };
        }

        /// <summary>
        /// Reconstructs the job info from job id.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        /// <returns></returns>
        public static JobInfo RebuildJobInfoFromId(Guid jobId)
        {
            var jobInfoPath = GetJobInfoAbsoluteFilename(jobId);
            if (jobInfoPath != null && File.Exists(jobInfoPath))
            {
                var jobInfo = JobInfo.DeSerialize(XDocFactory.LoadFrom(jobInfoPath, MimeType.XML));
                jobInfo.ProjectName = jobInfo.ProjectName.Trim();
                if (string.IsNullOrEmpty(jobInfo.ProjectName))
                {
                    jobInfo.ProjectName = "NoName";
                }
                return jobInfo;
            }
            return null;
        }

        /// <summary>
        /// Returns the thumbnail image if it exists for the input jobId.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        /// <returns>Byte array containing the image, or null if the file does not exist.</returns>
        public byte[] GetThumbnail(Guid jobId)
        {
            var thumbnailPath = GetJobThumbnailAbsoluteFilename(jobId);
            try
            {
                return File.ReadAllBytes(thumbnailPath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the render progress output for the input jobId.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        /// <returns>Byte array containing the image, or null if the file does not exist.</returns>
        public byte[] GetRenderProgressOutput(Guid jobId)
        {
            var renderProgressPath = GetJobRenderProgressAbsoluteFilename(jobId);
            try
            {
                return File.ReadAllBytes(renderProgressPath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the render progress output for jobs dumped outside standard queue file structure.
        /// </summary>
        /// <param name="fileName">The absolute path and filename.</param>
        /// <returns>Byte array containing the image, or null if the file does not exist.</returns>
        public byte[] GetRenderProgressOutput(string fileName)
        {
            try
            {
                return File.ReadAllBytes(fileName);
            }
            catch
            {
                return null;
            }
        }



        /// <summary>
        /// Returns the missing files list generated by the AddJob call.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        /// <returns>XDoc containing the <missing-files> tag along with child elements.</returns>
        public XDoc GetMissingFilesList(Guid jobId)
        {
            Dictionary<string, byte[]> missingFilesList;
            if (this.missingFilesPerJob.TryGetValue(jobId, out missingFilesList))
                return BuildMissingFilesXDoc(missingFilesList);
            return null;
        }

        #region UploadReference
        private UploadFilePaths BuildUploadFilePaths(
            string userName, string projectName, Guid jobId,
            string relativeFilePath, string clientDirSeparator)
        {
            // Replace the client directory separator with server directory separator.
            string serverRelativePath = relativeFilePath.Replace(clientDirSeparator, System.IO.Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture));
            string hashedProjectPath = GetHashedProjectBifPath(userName, projectName);
            string hashedJobPath = GetHashedJobBifPath(userName, projectName, jobId);

            var hashFileName = serverRelativePath + ".hash";
            var projectFileName = Path.Combine(hashedProjectPath, serverRelativePath);
            var jobFileName = Path.Combine(hashedJobPath, serverRelativePath);
            if (!IsWithinDirectory(hashedProjectPath, projectFileName) || !IsWithinDirectory(hashedJobPath, jobFileName))
            {
                throw new ArgumentException($"The file path \"{relativeFilePath}\" is outside the project bif directory.", nameof(relativeFilePath));
            }
            return new UploadFilePaths
            {
                ServerRelativePath = serverRelativePath,
                ProjectHashFileName = Path.Combine(hashedProjectPath, hashFileName),
                JobHashFileName = Path.Combine(hashedJobPath, hashFileName),
                ProjectFileName = projectFileName,
                JobFileName = jobFileName
            };
        }

        private static bool IsWithinDirectory(string baseDirectory, string path)
        {
            string fullBase = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        private void UpdateMissingFiles(Guid jobId, string serverRelativePath)
        {
            // Remove the current file from the list of missing files.
            Dictionary<string, byte[]> missingFilesList;
            if (this.missingFilesPerJob.TryGetValue(jobId, out missingFilesList))
            {
                missingFilesList.Remove(serverRelativePath);
                log.InfoFormat("Uploaded {0}. Missing file count: {1}", serverRelativePath, missingFilesList.Count);
                if (missingFilesList.Count == 0)
                    this.missingFilesPerJob.Remove(jobId);
            }
            else
            {
                log.InfoFormat("Uploaded {0}. Missing file count: unknown.", serverRelativePath);
            }
        }

        private void CopyFilesToJobDirectory(Guid jobId, UploadFilePaths filePaths)
        {
            // Create a copy of the project bif, project bif's hash file, const BIF's and const BIF's hash file in the specific jobs directory.
            MandateDirectoryExists(LongDirectory.GetParent(filePaths.JobFileName)?.FullName);
            try
            {
                LongFile.Copy(filePaths.ProjectFileName, filePaths.JobFileName);
                LongFile.Copy(filePaths.ProjectHashFileName, filePaths.JobHashFileName);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("UploadReference (Copy) on {0} Exception: {1}", filePaths.ProjectFileName, ex.ToString());
            }
        }

        /// <summary>
        /// Uploads a file reference to the server.
        /// </summary>
        /// <param name="userName">Logged in username.</param>
        /// <param name="projectName">Project of the submitted job.</param>
        /// <param name="jobId">The jobid.</param>
        /// <param name="filePathRelativeToBifRoot">The filename relative the project's bif directory.</param>
        /// <param name="clientDirectorySeparatorChar">Defines the client directory separator character. This is needed to spot file paths within the project.</param>
        /// <param name="fileReference">the file reference.</param>
        /// <returns>bool.</returns>
        public bool UploadReference(string userName, string projectName, Guid jobId, string filePathRelativeToBifRoot,
            string clientDirectorySeparatorChar, string fileReference)
        {
            UploadFilePaths paths = BuildUploadFilePaths(userName, projectName, jobId, filePathRelativeToBifRoot, clientDirectorySeparatorChar);
            MandateDirectoryExists(LongDirectory.GetParent(paths.ProjectFileName).FullName);

            // Save file to the hash bif.
            try
            {
                LongFile.Copy(fileReference, paths.ProjectFileName);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("UploadReference (Copy) on {0} Exception: {1}", paths.ProjectFileName, ex.ToString());
                return false;
            }

            // Compute the hash from the file and save it to the hash bif.
            try
            {
                byte[] hash;
                using (FileStream fileSource = File.Open(fileReference, FileMode.Open))
                {
                    hash = this.crypto.ComputeHash(fileSource);
                }
                LongFile.WriteAllBytes(paths.ProjectHashFileName, hash);
                LongDirectory.Delete(Path.GetDirectoryName(fileReference), true);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("UploadReference (ComputeHash. WriteAllBytes, Delete) on {0} Exception: {1}", paths.ProjectFileName, ex.ToString());
            }

            // Copy to job specific directory.
            CopyFilesToJobDirectory(jobId, paths);

            // Remove the uploaded file from the missing files list
            UpdateMissingFiles(jobId, paths.ServerRelativePath);

            return true;
        }

        #endregion

        #region UploadFile

        /// <summary>
        /// Uploads a file to the server.
        /// </summary>
        /// <param name="userName">Logged in username.</param>
        /// <param name="projectName">Project of the submitted job.</param>
        /// <param name="jobId">the job id.</param>
        /// <param name="filePathRelativeToBifRoot">The filename relative the project's bif directory.</param>
        /// <param name="clientDirectorySeperatorChar">Defines the client directory separator character. This is needed to spot file paths within the project.</param>
        /// <param name="fileContents">The file contents.</param>
        /// <returns>bool.</returns>
        public bool UploadFile(string userName, string projectName, Guid jobId, string filePathRelativeToBifRoot, string clientDirectorySeperatorChar, byte[] fileContents)
        {
            UploadFilePaths paths = BuildUploadFilePaths(userName, projectName, jobId, filePathRelativeToBifRoot, clientDirectorySeperatorChar);
            MandateDirectoryExists(LongDirectory.GetParent(paths.ProjectFileName).FullName);

            // Save file to the hash bif.
            try
            {
                LongFile.WriteAllBytes(paths.ProjectFileName, fileContents);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("UploadReference (WriteAllBytes) on {0} Exception: {1}", paths.ProjectFileName, ex.ToString());
                return false;
            }

            // Compute the hash from the file and save it to the hash bif.
            try
            {
                byte[] hash = this.crypto.ComputeHash(fileContents);
                LongFile.WriteAllBytes(paths.ProjectHashFileName, hash);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("UploadReference (ComputeHash and WriteAllBytes) on {0} Exception: {1}", paths.ProjectFileName, ex.ToString());
            }

            // Copy to job specific directory.
            CopyFilesToJobDirectory(jobId, paths);

            // Remove the uploaded file from the missing files list
            UpdateMissingFiles(jobId, paths.ServerRelativePath);

            return true;
        }
        #endregion

        #region Directory and filename helpers
        public static string GetBaseJobsPath(string userName, string projectName)
        {
            return Path.Combine(BasePath, Path.Combine(userName, projectName, "jobs"));
        }
        public static string GetProjectBifPath(string userName, string projectName)
        {
            return Path.Combine(BasePath, Path.Combine(userName, projectName, "bif"));
        }
        public static string GetHashedBaseJobsPath(string userName, string projectName)
        {
            return Path.Combine(BasePath, Path.Combine(GetHashedProjectPath(userName, projectName), "jobs"));
        }

        /// <summary>
        /// Returns the path of the individual job.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="jobId">The job identifier.</param>
        /// <returns></returns>
        public static string GetHashedJobPath(string userName, string projectName, Guid jobId)
        {
            return Path.Combine(GetHashedBaseJobsPath(userName, projectName), jobId.ToString());
        }

        public static string GetBaseSessionsPath(string userName, string projectName)
        {
            return Path.Combine(BasePath, Path.Combine(GetHashedProjectPath(userName, projectName), "sessions"));
        }
        public static string GetSessionPath(string userName, string projectName, Guid sessionId)
        {
            return Path.Combine(GetBaseSessionsPath(userName, projectName), sessionId.ToString());
        }
        public static string GetHashedProjectPath(string userName, string projectName)
        {
            if (string.IsNullOrWhiteSpace(projectName)) return GetUserNamePath(userName);
            var hashCode = projectName.GetHashCode();
            var base32 = Base32.ToBase32String(BitConverter.GetBytes(hashCode), false);
            return Path.Combine(BasePath, Path.Combine(userName, base32));
        }

        public static string GetUserNamePath(string userName) => Path.Combine(BasePath, userName);

        public static string[] GetUserProjects(string userName) => Directory.Exists(GetUserNamePath(userName)) ? Directory.GetDirectories(GetUserNamePath(userName)) : null;

        public static string GetHashedProjectBifPath(string userName, string projectName)
        {
            return Path.Combine(GetHashedProjectPath(userName, projectName), "bif");
        }

        public static string GetProjectBifThumbnailPath(string userName, string projectName)
        {
            return Path.Combine(GetHashedProjectBifPath(userName, projectName), "Thumb.png");
        }

        public static string GetTempFilePath(string extension)
        {
            MandateDirectoryExists(Path.Combine(BasePath, "Temp"));
            // Just do a dumb 16-character random name, in the Temp directory. 
            var tmpName = "";
            for (int i = 0; i < 16; ++i) tmpName += "0123456789abcdefghijklmnopqrstuvwxyz"[random.Next(36)];
            var ret = Path.Combine(Path.Combine(BasePath, "Temp"), "Temp." + tmpName);
            if (!string.IsNullOrEmpty(extension)) ret += "." + extension;
            return ret;
        }

        public static string GetJobPathByJobId(Guid jobId)
        {
            if (Directory.Exists(BasePath))
            {
                var rootDirectory = new DirectoryInfo(BasePath);
                var matchesJob = rootDirectory.GetDirectories("*", SearchOption.AllDirectories)
                    .Where(dir => !dir.FullName.Contains(GetPublicOutputPath()))
                    .Where(dir => dir.Name == jobId.ToString()).ToList();
                if (matchesJob.Count() > 1) throw new NotSupportedException($"More than one directory with id: {jobId} was found");
                else if (matchesJob.Count() == 1) return matchesJob.First().FullName;
            }
            return null;
        }

        public static string GetHashedJobBifPath(string userName, string projectName, Guid jobId)
        {
            return Path.Combine(GetHashedJobPath(userName, projectName, jobId), "bif");
        }

        public static string GetHashedJobInfoAbsoluteFilename(string userName, string projectName, Guid jobId)
        {
            return Path.Combine(GetHashedJobPath(userName, projectName, jobId), JOB_INFO_FILENAME);
        }

        public static string GetHashedJobInfoBifPath(string userName, string projectName, Guid jobId)
        {
            return Path.Combine(GetHashedJobBifPath(userName, projectName, jobId), JOB_INFO_FILENAME);
        }

        public static JobInfo LoadJobInfoFromPath(string path)
        {
            if (!File.Exists(path))
                return null;
            return JobInfo.DeSerialize(XDocFactory.LoadFrom(path, MimeType.XML));
        }

        public static string GetJobTempFilenamePath(Guid jobId)
        {
            return Path.Combine(FolderPaths.TempViz, $"{jobId}_FileName.txt");
        }

        public static string GetCanceledJobsFilename()
        {
            return Path.Combine(GetAdminPath(), "canceledJobs.xml");
        }

        public static string GetJobInfoAbsoluteFilename(Guid jobId)
        {
            var jobPath = GetJobPathByJobId(jobId);
            if (string.IsNullOrEmpty(jobPath))
                return null;
            return Path.Combine(jobPath, JOB_INFO_FILENAME);
        }

        /// <summary>
        /// Loads the status of the job from the job info file. This should match the SqlQueueEngine.GetStatus. 
        /// Do not place file checks here. There can be too many statuses for that to be accurate, 
        /// or readable.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        /// <returns>JobStatus.</returns>
        public static JobStatusContainer LoadStatusFromJobInfoFile(Guid jobId)
        {
            var statusContainer = new JobStatusContainer { JobStatus = JobStatus.Deleted };
            var jobInfo = LoadJobInfoFile(jobId);
            if (jobInfo != null)
                statusContainer.JobStatus = jobInfo.JobStatus;
            return statusContainer;
        }
        public static ProcessorStatus LoadProcessorStatusFromJobInfoFile(Guid jobId)
        {
            var processorStatus = new ProcessorStatus();
            var jobInfo = LoadJobInfoFile(jobId);
            if (jobInfo != null)
                processorStatus = jobInfo.ProcessorStatus;
            return processorStatus;
        }

        public static JobInfo LoadJobInfoFile(Guid jobId)
        {
            JobInfo jobInfo = null;
            var jobInfoPath = GetJobInfoAbsoluteFilename(jobId);
            if (!string.IsNullOrEmpty(jobInfoPath) && File.Exists(jobInfoPath))
            {
                FileHelpers.WaitUntilUnlocked(jobInfoPath, 50, 100);
                QueueEngineDreamParser.UnwrapJobInfo(XDocFactory.LoadFrom(jobInfoPath, MimeType.XML), out jobInfo);
            }
            return jobInfo;
        }

        public static string GetHashedJobRenderDefinitionAbsoluteFilename(string userName, string projectName, Guid jobId)
        {
            return Path.Combine(GetHashedJobPath(userName, projectName, jobId), RENDER_DEFINITION_FILENAME);
        }

        public static string GetHashedJobDeviceConfigurationAbsoluteFilename(string userName, string projectName, Guid jobId)
        {
            return Path.Combine(GetHashedJobPath(userName, projectName, jobId), DEVICE_CONFIGURATION_FILENAME);
        }
        public static string GetHashedJobOutputPath(string userName, string projectName, Guid jobId)
        {
            return GetJobOutputPath(GetHashedJobPath(userName, projectName, jobId));
        }

        public static string GetJobOutputPath(Guid jobId)
        {
            return GetJobOutputPath(GetJobPathByJobId(jobId));
        }

        public static string GetPublicOutputPath()
        {
            return Path.Combine(BasePath, "output");
        }

        public static string GetPublicJobOutputPath(Guid jobId)
        {
            return Path.Combine(GetPublicOutputPath(), jobId.ToString());
        }
        public static string GetJobOutputZipAbsoluteFilename(Guid jobId)
        {
            return Path.Combine(GetPublicJobOutputPath(jobId), jobId + ".zip");
        }
        public static string GetJobThumbnailAbsoluteFilename(Guid jobId)
        {
            return Path.Combine(GetJobOutputPath(jobId), GetJobThumbnailFilename(jobId));
        }
        public static string GetJobThumbnailFilename(Guid jobId)
        {
            return $"{jobId}_thumbnail.jpg";
        }
        public static bool IsJobThumbnailFilename(string filename, Guid jobId)
        {
            return filename == GetJobThumbnailFilename(jobId);
        }

        public static string GetJobRenderProgressAbsoluteFilename(Guid jobId)
        {
            var jobInfo = RebuildJobInfoFromId(jobId);
            if (jobInfo == null)
                return null;
            return GetUnfinishedJobOutputFile(jobInfo.UserName, jobInfo.ProjectName, jobId, jobInfo.RenderOutputSettings.MediaSettings.ImageFormat.GetExtension());
        }

        public static string GetUnfinishedJobOutputFile(string userName, string projectName, Guid jobId, string extention)
        {
            return Path.Combine(GetHashedJobPath(userName, projectName, jobId), "output", $"{projectName}{extention}");
        }
        public static string GetJobManifestAbsoluteFilename(string userName, string projectName, Guid jobId)
        {
            return Path.Combine(GetHashedJobPath(userName, projectName, jobId), MANIFEST_FILENAME);
        }

        public static string GetHashFileName(string sourceFileName)
        {
            return sourceFileName + ".hash";
        }

        public static string GetStateFileName(string sourceFileName)
        {
            return sourceFileName + ".state";
        }

        public static string GetAdminPath()
        {
            return Path.Combine(BasePath, "admin");
        }

        public static string GetFullyQualifiedStateFileName(string fileName)
        {
            return Path.Combine(GetAdminPath(), GetStateFileName(fileName));
        }
        #endregion

        public static void MandateDirectoryExists(string path)
        {
            if (!LongDirectory.Exists(path))
            {
                var dir = LongDirectory.CreateDirectory(path);
                log.InfoFormat("Created Directory {0}", path);
                dir?.Refresh();
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Saves the manifest to the file system.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="jobId">The job id.</param>
        /// <param name="manifest">The manifest.</param>
        private void SaveManifest(string userName, string projectName, Guid jobId, XDoc manifest)
        {
            //Convert the path to current OS notation
            string dirSeperator = manifest["directory-seperator-char"].AsInnerText;

            foreach (XDoc fileName in manifest["file-hashes/file-hash/@file-name"])
            {
                fileName.ReplaceValue(fileName.AsText.Replace(dirSeperator, System.IO.Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture)));
            }

            var filename = GetJobManifestAbsoluteFilename(userName, projectName, jobId);
            manifest.Save(filename);
            log.InfoFormat("Saved manifest file to {0}", filename);
        }

        public static XDoc GetJobManifest(string userName, string projectName, Guid jobId)
        {
            return XDocFactory.LoadFrom(Path.Combine(GetHashedJobPath(userName, projectName, jobId), MANIFEST_FILENAME), MimeType.XML);
        }

        /// <summary>
        /// Get a list of all the hash files in the project
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="projectName">Name of the project.</param>
        /// <returns>List of all the hash files in the current project</returns>
        public static IEnumerable<FileInfo> GetProjectHashFiles(string userName, string projectName)
        {
            string path = GetHashedProjectBifPath(userName, projectName);
            if (!LongDirectory.Exists(path))
            {
                LongDirectory.CreateDirectory(path);
                return null;
            }
            return GetHashFiles(path);
        }

        /// <summary>
        /// Get a list of all the hash files in the job
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="jobId">The job id.</param>
        /// <returns>List of all the hash files in the job</returns>
        public static IEnumerable<FileInfo> GetJobHashFiles(string userName, string projectName, Guid jobId)
        {
            string path = GetHashedJobBifPath(userName, projectName, jobId);
            if (!LongDirectory.Exists(path))
            {
                LongDirectory.CreateDirectory(path);
                return null;
            }
            return GetHashFiles(path);
        }

        private static IEnumerable<FileInfo> GetHashFiles(string path)
        {
            DirectoryInfo dinfo = new DirectoryInfo(LongFile.ExtendPath(path));
            return dinfo.GetFiles("*.hash", SearchOption.AllDirectories);
        }

        /// <summary>
        /// Creates the job directories within the job entry
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="jobId">The job id.</param>
        private void CreateJobDirectories(string userName, string projectName, Guid jobId)
        {
            MandateDirectoryExists(GetUserNamePath(userName));

            MandateDirectoryExists(GetHashedProjectPath(userName, projectName));

            // Get the path of the jobid and check to ensure the directory exists
            var path = GetHashedJobPath(userName, projectName, jobId);
            MandateDirectoryExists(path);

            // Create a job specific output path
            MandateDirectoryExists(GetJobOutputPath(path));
        }

        /// <summary>
        /// Creates a list of missing files between the two input lists.  The input file paths are all client-relative paths.
        /// </summary>
        /// <param name="manifest">The manifest.</param>
        /// <param name="sourceFiles">The hash files.</param>
        /// <returns></returns>
        public static Dictionary<string, byte[]> GenerateMissingFilesList(XDoc manifest, IEnumerable<FileInfo> sourceFiles)
        {
            // Build a list of missing files for the client
            var missingFilesList = new Dictionary<string, byte[]>();

            if (manifest != null)
            {
                // Make sure all hash files in the manifest are present on disk. If not, add them to a list of missing files.

                log.Debug("Creating list of missing files...");

                // Manifest hashes
                IEnumerable<XDoc> manifestHashFiles = from XDoc fileHashElement in manifest["file-hashes/file-hash"]
                                                      select fileHashElement;

                //Convert to hashset for reliable compare
                var sourceHashset = new HashSet<String>();
                if (sourceFiles != null)
                {
                    foreach (FileInfo file in sourceFiles)
                    {
                        sourceHashset.Add(Convert.ToBase64String(LongFile.ReadAllBytes(file.FullName)));
                    }
                }


                //Compare
                foreach (XDoc fileHashEle in manifestHashFiles)
                {
                    string fileName = fileHashEle["@file-name"].AsText;
                    string base64HashValue = fileHashEle.AsInnerText;
                    if (!sourceHashset.Contains(base64HashValue))
                    {
                        // Exception for target shaders files - they are not generated. 
                        if (!fileName.Contains("shaders.shader_decl.mi") && !fileName.Contains("textures_inline.shader_decl.mi"))
                        {
                            missingFilesList.Add(fileName, Convert.FromBase64String(base64HashValue));
                        }
                        log.Debug("Missing file: " + fileName);
                    }
                    else
                    {
                        log.Debug("File " + fileName + " is already present.");
                    }

                }
            }
            return missingFilesList;
        }

        private XDoc BuildMissingFilesXDoc(Dictionary<string, byte[]> missingFileDictionary)
        {
            var missingFilesXDoc = new XDoc("missing-files");
            foreach (var missingFile in missingFileDictionary)
            {
                missingFilesXDoc
                    .Start("missing-file")
                        .Attr("file-name", missingFile.Key)
                        .Value(missingFile.Value)
                    .End();
            }
            return missingFilesXDoc;
        }

        private void SaveRenderDefinitionAndDeviceConfiguration(string userName, string projectName, Guid jobId, IRenderOutputSettings renderOutputSettings, RenderDeviceConfiguration deviceConfiguration)
        {
            renderOutputSettings.Filename = GetHashedJobBifPath(userName, projectName, jobId);
            renderOutputSettings.OutputSettings.OutputFolder = GetHashedJobOutputPath(userName, projectName, jobId);

            // Write the RenderOutputSettings to a file called renderdefinition.xml
            var renderDefinitionFilename = GetHashedJobRenderDefinitionAbsoluteFilename(userName, projectName, jobId);
            using (var fs = new FileStream(renderDefinitionFilename, System.IO.FileMode.CreateNew))
                RenderOutputSettingsSerializer.Serialize(fs, renderOutputSettings);

            log.InfoFormat("Saved RenderOutputSettings to {0} for jobId {1}", renderDefinitionFilename, jobId);

            var deviceConfigurationFilename = GetHashedJobDeviceConfigurationAbsoluteFilename(userName, projectName, jobId);
            using (var fs = new FileStream(deviceConfigurationFilename, System.IO.FileMode.Create))
                DeviceConfigurationSerializer.Serialize(fs, deviceConfiguration);

            log.InfoFormat("Saved RenderDeviceConfiguration to {0} for jobId {1}", deviceConfigurationFilename, jobId);
        }

        private static string GetJobOutputPath(string jobPath)
        {
            return jobPath == null ? string.Empty : Path.Combine(jobPath, "output");
        }
        #endregion


        #region IDisposable Support
        private bool _disposedValue = false; // To detect redundant calls

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    crypto?.Dispose();
                }

                _disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        class UploadFilePaths
        {
            public string ServerRelativePath { get; set; }
            public string ProjectHashFileName { get; set; }
            public string JobHashFileName { get; set; }
            public string ProjectFileName { get; set; }
            public string JobFileName { get; set; }
        }
    }
}
