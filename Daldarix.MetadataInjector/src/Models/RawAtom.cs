/*
 * Base node of the atom tree. It holds the parent link, the size fields, the source offset and the
 * payload bytes. Assigning Data triggers ProcessData, which subclasses use to parse. Write emits
 * the header, then the optional 64-bit size, then the payload. RecalculateSizes propagates size
 * changes from a node up to the root.
 */
using System.IO;
using Daldarix.MetadataInjector.Engine;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models
{
    public abstract class RawAtom
    {
        private byte[] _data;

        protected RawAtom(RawAtom parent)
        {
            Parent = parent;
            Size = 8;
            // Size 8 is a bare header with no payload; BigSize -1 means no 64-bit size is set.
            BigSize = -1;
        }

        protected bool IsDirty { get; set; }

        public bool ShouldGenerateDisplayData { get; set; }

        public long SourceOffset { get; set; }

        public RawAtom Parent { get; set; }

        public string DisplayData { get; set; }

        public uint Size { get; set; }
        public long BigSize { get; set; }

        public byte[] Data
        {
            get => _data;
            set
            {
                _data = value;
                // Assigning Data always reparses it. SetProcessedData stores bytes without
                // triggering ProcessData.
                ProcessData(_data);
            }
        }

        /// <summary>
        /// The 64-bit form applies only when Size is 1 and BigSize is positive. With Size 1 and
        /// BigSize 5000000000, AtomSize is 5000000000, HeaderSize is 16 and DesiredDataSize is
        /// 4999999984.
        /// </summary>
        public long AtomSize => Size == 1 && BigSize > 0 ? BigSize : Size;

        public int HeaderSize => Size == 1 && BigSize > 0 ? 16 : 8;

        public long DesiredDataSize => AtomSize - HeaderSize;

        protected void SetProcessedData(byte[] data)
        {
            _data = data;
        }

        protected virtual void ProcessData(byte[] data) {}

        public void Write(Stream stream)
        {
            WriteHeader(stream);
            // Writes the 64-bit size only in the Size 1 form; otherwise it writes nothing.
            WriteBigHeader(stream);
            WriteData(stream);
        }

        protected virtual void WriteHeader(Stream stream)
        {
            var b = Size.ToBytes(true);
            stream.Write(b, 0, b.Length);
        }

        protected virtual void WriteBigHeader(Stream stream)
        {
            if (Size == 1 && BigSize > 0)
            {
                var b = BigSize.ToBytes(true);
                stream.Write(b, 0, b.Length);
            }
        }

        protected virtual void WriteData(Stream stream) {}

        public T GetParentNodeOfType<T>() where T : RawAtom
        {
            // Compares exact runtime types and climbs until Parent is null, returning null if no
            // ancestor matches.
            if (GetType() == typeof(T))
            {
                return (T)this;
            }
            return Parent?.GetParentNodeOfType<T>();
        }

        protected virtual void RecalculateSize()
        {
            // With no Data, the current size is left unchanged.
            if (Data == null) return;

            if (Data.Length >= uint.MaxValue)
            {
                BigSize = Data.Length + 16;
                Size = 1;
            }
            else
            {
                // The 8 bytes cover the size and name fields, so a 20-byte payload gives Size 28.
                Size = (uint)Data.Length + 8;
            }
        }

        public void RecalculateSizes()
        {
            RecalculateSize();
            // Each ancestor recomputes in turn, so container sizes pick up the change below them.
            Parent?.RecalculateSizes();
        }
    }
}
