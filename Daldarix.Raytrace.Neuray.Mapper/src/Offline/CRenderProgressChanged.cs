/*
 * Carries a render's progress fraction and elapsed time as a binary message; Write emits a 4-byte
 * float, then the elapsed time as 64-bit ticks, and Read must consume them in that same order.
 */
namespace Daldarix.Raytrace.Neuray.Mapper.Offline
{
    using System;
    using System.IO;
    using Daldarix.Common.Base.Net;

    [Serializable]
    public class CRenderProgressChanged : IBinaryStreamSerializable
    {
        public float CurrentProgress { get; set; }

        public TimeSpan ElapsedTime { get; set; }

        #region IBinaryStreamSerializable Members

        public void Write(BinaryWriter writer)
        {
            writer.Write(CurrentProgress);
            writer.Write(ElapsedTime.Ticks);
        }

        public void Read(BinaryReader reader)
        {
            CurrentProgress = reader.ReadSingle();
            ElapsedTime = TimeSpan.FromTicks(reader.ReadInt64());
        }

        #endregion
    }
}
