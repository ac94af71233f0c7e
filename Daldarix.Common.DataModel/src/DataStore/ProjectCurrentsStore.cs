/*
 * Keeps an IProjectCurrentsStorage in a file at a fixed path. The file format is left to
 * ProjectCurrentsLoadSave, and reading and writing are hooked into FileBasedDataStore.
 */
using System.IO;
using Daldarix.Common.DataModel.Currents;

namespace Daldarix.Common.DataModel.DataStore
{
    public class ProjectCurrentsStore : FileBasedDataStore<IProjectCurrentsStorage>
    {
        /// <summary>
        /// One loader instance serves every read and write of this store.
        /// </summary>
        private readonly ProjectCurrentsLoadSave projectCurrentsLoadSave = new ProjectCurrentsLoadSave();

        public ProjectCurrentsStore(string filePath) : base(filePath)
        {
            
        }

        protected override IProjectCurrentsStorage DeserializeFile()
        {
            using (var fileStream = File.OpenRead(FilePath))
            {
                return projectCurrentsLoadSave.LoadProjectCurrentsStorage(fileStream);
            }
        }

        protected override void SerializeFile(IProjectCurrentsStorage item)
        {
            // The old file is deleted because File.OpenWrite would not truncate it, and a shorter
            // save would otherwise keep stale trailing bytes.
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }

            using (var fileStream = File.OpenWrite(FilePath))
            {
                projectCurrentsLoadSave.SaveProjectCurrentsStorage(item, fileStream);
            }
        }
    }
}
