/*
 * Reads an IProjectCurrentsStorage from a stream and writes one back to a stream.
 */
using System.IO;
using Daldarix.Common.Project.Project;

namespace Daldarix.Common.Project.Project
{
    public interface IProjectCurrentsLoadSave
    {
        IProjectCurrentsStorage LoadProjectCurrentsStorage(Stream stream);
        void SaveProjectCurrentsStorage(IProjectCurrentsStorage projectCurrentsStorage, Stream stream);
    }
}
