using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A utility class allowing deep copy based on serialization.
    /// </summary>
    public static class CopyUtility
    {
        /// <summary>
        /// Performs a deep copy of the input data model.
        /// </summary>
        public static T DeepCopy<T>(object toClone)
        {
            // Relies on BinaryFormatter, so toClone and everything it reaches must be marked
            // [Serializable]. The cast to T throws if the restored object is not a T.
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, toClone);
                // The stream is rewound so that deserialization reads from the start of what was
                // just written.
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
