/*
 * Carries the renderer's current state text as a binary message.
 */
namespace Daldarix.Raytrace.Neuray.Mapper.Offline
{
    using System;
    using System.IO;
    using Daldarix.Common.Base.Net;

    [Serializable]
    public class CRenderStateChanged : IBinaryStreamSerializable
    {
        public string CurrentState { get; set;  }

        #region IBinaryStreamSerializable Members

        public void Write(BinaryWriter writer)
        {
            writer.Write(CurrentState);
        }

        /// <summary>
        /// ReadString expects the length-prefixed string that BinaryWriter.Write(string) emits;
        /// Write throws ArgumentNullException when CurrentState is null.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            CurrentState = reader.ReadString();
        }

        #endregion
    }

}
