/*
 * Gives atoms a four-character name and a numeric Type derived from it. The name is serialized
 * right after the size field, and Data is written as the payload.
 */
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Models
{
    public abstract class BaseAtom : RawAtom
    {
        private string _name;
        protected BaseAtom(RawAtom parent, string name) : base(parent) { Name = name; }
        public string Name
        {
            get => _name;
            private set
            {
                _name = value;
                // Type is recomputed from Name on every set; the setter is private, so only the
                // constructor sets it.
                Type = Name.ToUInt32();
            }
        }
        public uint Type { get; private set; }
        public override string ToString()
        {
            // BigSize stays -1 until a 64-bit size is assigned, so the 32-bit Size is shown
            // otherwise.
            return BigSize >= 0 ? $"{Name} ({BigSize} bytes)" : $"{Name} ({Size} bytes)";
        }

        protected override void WriteHeader(System.IO.Stream stream)
        {
            // Writes the size first, then the name. RawAtom.Write adds the 64-bit size only after
            // this, giving the order size, name, big size.
            base.WriteHeader(stream);

            var b = Name.ToBytes();
            stream.Write(b, 0, b.Length);
        }

        protected override void WriteData(System.IO.Stream stream)
        {
            if (Data == null) return;
            stream.Write(Data, 0, Data.Length);
        }
    }
}
