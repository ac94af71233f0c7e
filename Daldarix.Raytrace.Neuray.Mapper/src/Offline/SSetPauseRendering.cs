/*
 * Carries a pause flag as a one-byte binary message that Write emits and Read reads back.
 */
namespace Daldarix.Raytrace.Neuray.Mapper.Offline
{
    using System;
    using System.IO;
    using Daldarix.Common.Base.Net;

    [Serializable]
    public class SSetPauseRendering : IBinaryStreamSerializable
    {
        public bool Pause { get; set; }

        #region IBinaryStreamSerializable Members

        public void Write(BinaryWriter writer)
        {
            writer.Write(Pause);
        }

        public void Read(BinaryReader reader)
        {
            // Any nonzero byte reads as true.
            Pause = reader.ReadBoolean();
        }

        #endregion
    }

}
