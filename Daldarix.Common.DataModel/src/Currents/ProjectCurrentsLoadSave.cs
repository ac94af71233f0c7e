/*
 * Reads and writes a project's stored current selections as XML through one shared XmlSerializer
 * built for ProjectCurrentsStorage.
 */
namespace Daldarix.Common.DataModel.Currents
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    public class ProjectCurrentsLoadSave : IProjectCurrentsLoadSave
    {
        private static readonly XmlSerializer ProjectCurrentsStorageSerializer = new XmlSerializer(typeof(ProjectCurrentsStorage));

        public IProjectCurrentsStorage LoadProjectCurrentsStorage(Stream stream)
        {

            // Rewinds before reading, so the stream must be seekable; an empty stream yields null
            // instead of a deserialization error.
            stream.Position = 0;
            if (stream.Length == 0)
            {
                return null;
            }

            return ProjectCurrentsStorageSerializer.Deserialize(stream) as IProjectCurrentsStorage;
        }

        public void SaveProjectCurrentsStorage(IProjectCurrentsStorage iProjectCurrentsStorage, Stream stream)
        {
            // Only the concrete ProjectCurrentsStorage type can be written; a null argument or any
            // other implementation throws ApplicationException.
            ProjectCurrentsStorageSerializer.Serialize(stream, iProjectCurrentsStorage as ProjectCurrentsStorage ?? throw new ApplicationException("Unexpected IProjectCurrentsStorage type."));
        }
    }
}
