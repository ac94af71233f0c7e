using System.IO;

namespace Daldarix.Common.Base.Net
{
    /// <summary>
    /// An interface to be implemented by a user type in order for it
    /// to automatically participate in binary serialization / de-serialization
    /// </summary>
    public interface IBinaryStreamSerializable
    {
        /// <summary>
        /// Write the object to the stream 
        /// </summary>
        void Write(BinaryWriter writer);

        /// <summary>
        /// Read the object from the stream 
        /// </summary>
        void Read(BinaryReader reader);
    }
}
