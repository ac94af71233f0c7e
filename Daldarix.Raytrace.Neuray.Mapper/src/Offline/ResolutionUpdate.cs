/*
 * Carries a render resolution as a binary message of two 4-byte integers.
 */
namespace Daldarix.Raytrace.Neuray.Mapper.Offline
{
    using System;
    using System.IO;
    using Daldarix.Common.Base.Net;
    using Daldarix.Common.Base.Types;

    [Serializable]
    public class ResolutionUpdate : IBinaryStreamSerializable
    {
        public Int2 Resolution { get; set; }

        #region IBinaryStreamSerializable Members

        public void Write(BinaryWriter writer)
        {
            writer.Write(Resolution.X);
            writer.Write(Resolution.Y);
        }

        public void Read(BinaryReader reader)
        {
            // Reads X then Y, the order Write uses; swapping either side would transpose the
            // resolution.
            var x = reader.ReadInt32();
            var y = reader.ReadInt32();
            Resolution = new Int2(x, y);
        }

        #endregion
    }

}
