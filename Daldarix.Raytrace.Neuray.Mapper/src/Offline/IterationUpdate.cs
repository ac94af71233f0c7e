/*
 * Carries a frame count as a binary message made of a single 4-byte integer, which Write emits and
 * Read reads back.
 */
namespace Daldarix.Raytrace.Neuray.Mapper.Offline
{
    using System;
    using System.IO;
    using Daldarix.Common.Base.Net;

    [Serializable]
    public class IterationUpdate : IBinaryStreamSerializable
    {
        public int Frames { get; set; }

        #region IBinaryStreamSerializable Members

        public void Write(BinaryWriter writer)
        {
            writer.Write(Frames);
        }

        public void Read(BinaryReader reader)
        {
            Frames = reader.ReadInt32();
        }

        #endregion
    }

}
