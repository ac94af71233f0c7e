/*
 * A stop request with no payload: Write emits no bytes and Read consumes none, so the message type
 * alone carries its meaning.
 */
namespace Daldarix.Raytrace.Neuray.Mapper.Offline
{
    using System;
    using System.IO;
    using Daldarix.Common.Base.Net;

    [Serializable]
    public class SRequestStop : IBinaryStreamSerializable
    {
        #region IBinaryStreamSerializable Members

        public void Write(BinaryWriter writer)
        {
        }

        public void Read(BinaryReader reader)
        {
        }

        #endregion
    }

}
