/*
 * Base for stores that keep one value in one file. The constructor fixes a non-empty path,
 * GetValue and UpdateValue delegate to the subclass's DeserializeFile and SerializeFile, and Flush
 * deletes the file.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Daldarix.Common.Interfaces.DataStore;

namespace Daldarix.Common.DataModel.DataStore
{
    public abstract class FileBasedDataStore<TValue> : IFileBasedDataStore<TValue>
    {
        public event EventHandler ItemUpdated;
        public event EventHandler ItemFlushed;

        protected FileBasedDataStore(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("filePath must be specified!");
            }

            FilePath = filePath;
        }

        public TValue GetValue()
        {
            // A missing file yields the default value instead of an exception, so DeserializeFile
            // runs only when the file exists.
            if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
            {
                return default(TValue); 
            }

            return DeserializeFile();
        }

        public void UpdateValue(TValue value)
        {
            SerializeFile(value);

            // Raised only after SerializeFile returns; an exception there skips the event.
            if (ItemUpdated != null)
            {
                ItemUpdated(this, EventArgs.Empty);
            }
        }

        public void Flush()
        {
            // The delete and ItemFlushed happen only when the file exists; otherwise Flush does
            // nothing.
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
                if (ItemFlushed != null)
                {
                    ItemFlushed(this, EventArgs.Empty);
                }
            }
        }

        public string FilePath { get; private set; }

        protected abstract TValue DeserializeFile();
        protected abstract void SerializeFile(TValue item);

    }
}
