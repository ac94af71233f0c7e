/*
 * Loads and saves the project's current-node selection as XML through one static XmlSerializer
 * built for ProjectCurrentsStorage.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Daldarix.Common.Project.Project
{
    public class ProjectCurrentsLoadSave : IProjectCurrentsLoadSave
    {
        #region IProjectCurrentsLoadSave Members

        public IProjectCurrentsStorage LoadProjectCurrentsStorage(Stream stream)
        {
            return ProjectCurrentsStorageSerializer.Deserialize(stream) as IProjectCurrentsStorage;
        }

        public void SaveProjectCurrentsStorage(IProjectCurrentsStorage iProjectCurrentsStorage, Stream stream)
        {
            // Only the concrete ProjectCurrentsStorage can be written, because the serializer was
            // built for that type; any other implementation throws ApplicationException.
            var projectCurrentsStorage = iProjectCurrentsStorage as ProjectCurrentsStorage;
            if (projectCurrentsStorage == null)
            {
                throw new ApplicationException("Unexpected IProjectCurrentsStorage type.");
            }

            ProjectCurrentsStorageSerializer.Serialize(stream, projectCurrentsStorage);
        }

        #endregion IProjectCurrentsLoadSave Members

        /// <summary>
        /// Building an XmlSerializer is costly, so a single static instance is reused for every
        /// load and save.
        /// </summary>
        private static readonly XmlSerializer ProjectCurrentsStorageSerializer = new XmlSerializer(typeof(ProjectCurrentsStorage));
    }
}
