/*
 * Adapts the file-based store to data models saved as XML project documents. Loading opens the
 * file and reads its version. The stream is then passed through unchanged or converted by
 * ProjectVersioningManager into memory, deserialized into a ProjectDocumentFile, and handed to the
 * subclass to turn its ProjectSubtree into a model. Saving goes the other way: the subclass builds
 * a ProjectSubtree, which is wrapped in a ProjectDocumentFile and serialized into a freshly
 * recreated file.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Project.Project;
using Daldarix.Common.Project.Types;
using Daldarix.Common.Project.Versioning;

namespace Daldarix.Common.DataModel.DataStore
{
    public abstract class FileBasedBaseDataModelStore<TDataModel> : FileBasedDataStore<TDataModel> where TDataModel : IBaseDataModel
    {
        private readonly ProjectVersioningManager _projectVersioningManager;
        /// <summary>
        /// Static fields in a generic class exist once per closed type, so each TDataModel gets its
        /// own serializer shared by all its instances.
        /// </summary>
        private static readonly XmlSerializer ProjectDocumentFileSerializer = new XmlSerializer(typeof(ProjectDocumentFile));

        /// <summary>
        /// Set to the version read from the file while it is being opened, and keeps that value
        /// afterwards, including when loading throws.
        /// </summary>
        public float FileVersionBeingConverted { get; private set; }
       
        protected FileBasedBaseDataModelStore(string filePath)
            : base(filePath)
        {
           _projectVersioningManager = new ProjectVersioningManager();
        }

        /// <summary>
        /// An empty file produces a null stream, so the default value is returned instead of a
        /// model.
        /// </summary>
        protected override TDataModel DeserializeFile()
        {
            using (var stream = OpenVersionResolvedProjectDocumentFileStream(FilePath))
            {
                if (stream != null)
                {
                    var projectDoc = LoadProjectDocumentFileStream(stream);
                    return ConvertProjectSubtreeToDataModel(projectDoc.ProjectSubtree);
                }

                return default(TDataModel);
            }
        }

        protected override void SerializeFile(TDataModel dataModel)
        {
            // Deleted first because File.OpenWrite does not truncate an existing file, so old XML
            // could otherwise remain after the new document.
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }

            using (var fileStream = File.OpenWrite(FilePath))
            {
                // Conversion runs after the old file has been deleted and the new one opened, so
                // an exception here leaves an empty file behind.
                ProjectSubtree asset = this.ConvertDataModelProjectSubtree(dataModel);
                ProjectDocumentFile projectDoc = new ProjectDocumentFile(asset);
                ProjectDocumentFileSerializer.Serialize(fileStream, projectDoc);
            }
        }

        protected abstract TDataModel ConvertProjectSubtreeToDataModel(ProjectSubtree projectSubtree);
        protected abstract ProjectSubtree ConvertDataModelProjectSubtree(TDataModel dataModel);

        /// <summary>
        /// Attaches handlers that print console warnings for content the serializer does not
        /// recognize, then deserializes through ProjectDocumentFile.DeserializeProject.
        /// </summary>
        private static ProjectDocumentFile LoadProjectDocumentFileStream(Stream stream)
        {
            ProjectDocumentFileSerializer.UnknownAttribute +=
                (sender,
                 eventArgs) =>
                    {
                        ConsoleOutput.Warning("Unknown attribute - " + eventArgs.Attr.Name + "='" + eventArgs.Attr.Value + "'");
                    };
            ProjectDocumentFileSerializer.UnknownElement +=
                (sender,
                 eventArgs) =>
                    {
                        ConsoleOutput.Warning("Unknown Element - " + eventArgs.Element.Name + "='" + eventArgs.Element.Value + "'");
                    };
            ProjectDocumentFileSerializer.UnknownNode +=
                (sender,
                 eventArgs) =>
                    {
                        ConsoleOutput.Warning("Unknown Node:" + eventArgs.Name + " - " + eventArgs.Text);
                    };
            ProjectDocumentFileSerializer.UnreferencedObject +=
                (sender,
                 eventArgs) =>
                    {
                        ConsoleOutput.Warning("Unreferenced Object - " + eventArgs.UnreferencedObject);
                    };
            return ProjectDocumentFile.DeserializeProject(ProjectDocumentFileSerializer, stream);
        }

        /// <summary>
        /// Returns the original file stream rewound to the start, a memory stream holding the
        /// converted document, or null for an empty file; the caller disposes whichever it
        /// receives.
        /// </summary>
        private Stream OpenVersionResolvedProjectDocumentFileStream(string projectDocumentXmlFilePath)
        {
            var fs = File.OpenRead(projectDocumentXmlFilePath);
            try
            {
                if (fs.Length == 0)
                {
                    fs.Close();
                    return null;
                }

                FileVersionBeingConverted = ProjectDocumentFile.DetermineVersion(fs);
                // A file is read as-is when its version equals the current one within floating
                // tolerance, or is newer but has the same whole-number part. If the current
                // version were 3.2, a file at 3.5 would be read directly, while 4.0 or 3.0 would
                // go to conversion.
                if (MathHelpers.FloatingEqual(FileVersionBeingConverted, ProjectVersioningManager.CurrentVersion) ||
                    FileVersionBeingConverted > ProjectVersioningManager.CurrentVersion && (int) FileVersionBeingConverted == (int) ProjectVersioningManager.CurrentVersion)
                {
                    // Rewound so that deserialization starts from the beginning after the version
                    // has been read.
                    fs.Position = 0;
                    return fs;
                }

                // A version the manager cannot convert aborts the load, and the message gives both
                // the file version and the current version.
                if (!_projectVersioningManager.CanConvert(FileVersionBeingConverted, ProjectVersioningManager.CurrentVersion))
                {
                    throw new ApplicationException("Could not load file (version " + FileVersionBeingConverted + ", current version = " + ProjectVersioningManager.CurrentVersion + ")");
                }
                MemoryStream convertedFileStream = new MemoryStream();
                _projectVersioningManager.Convert(fs, convertedFileStream, FileVersionBeingConverted, ProjectVersioningManager.CurrentVersion);
                // The source file is closed once the conversion has been written into memory, and
                // the memory stream is rewound for reading.
                fs.Close();
                convertedFileStream.Position = 0;
                return convertedFileStream;
            }
            catch (Exception)
            {               
            
                    // The caller never receives the file stream on failure, so it is closed here
                    // before rethrowing.
                    fs.Close();
                    throw;
                
            }
        }
    }
}
