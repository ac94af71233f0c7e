using System;
using Daldarix.RenderOutputSettings.Settings;

namespace Daldarix.Queue.Client.Communication
{
    // Send a request to queue a new job to our server
    // This message contains the render job data
    // WARNING: This is sent via the normal communications channel and may be large and/or slow
    [Serializable]
    public class CRequestEnqueueJobWithData
    {
        public Daldarix.RenderOutputSettings.Settings.RenderOutputSettings RenderOutputSettings
        {
            get; set;
        }

        // Note: Since we accept job with static data we need to assign an ID for the returned message
        public Int32 ClientRenderID
        {
            get; set;
        }
    }

    // Returned data when new job returns from queue with static data sent from client
    [Serializable]
    public class SDataAcknowledged
    {
        public Int32 ClientRenderID
        {
            get; set;
        }
        public Int32 ServerRenderID
        {
            get; set;
        }
    }

    // Used to send COMPLETE data to server in one big gulp
    // Note: In the future, this structure may be incrementally split up into smaller parts to travel over a stream
    [Serializable]
    public class CRenderJobData : Common.Base.Net.IBinaryStreamSerializable
    {
        public byte[] Data // Will eventually only be part and not all data
        {
            get; set;
        }
        public Int32 Length
        {
            get; set;
        }
        public Boolean Complete
        {
            get; set;
        }
        public Int32 ServerRenderID
        {
            get; set;
        }
        public Int32 ClientRenderID
        {
            get; set;
        }

        /// <summary>
        /// The field order must match Read exactly. Length, not Data.Length, is written, and Write
        /// throws if Length is greater than Data.Length.
        /// </summary>
        public void Write(System.IO.BinaryWriter writer)
        {
            writer.Write(Length);
            writer.Write(Data, 0, Length);
            writer.Write(Complete);
            writer.Write(ServerRenderID);
            writer.Write(ClientRenderID);
        }
        public void Read(System.IO.BinaryReader reader)
        {
            // ReadBytes may return fewer than dataLength bytes at the end of the stream, so Length is
            // taken from Data.
            Int32 dataLength = reader.ReadInt32();
            Data = reader.ReadBytes(dataLength);
            Length = Data.Length;
            Complete = reader.ReadBoolean();
            ServerRenderID = reader.ReadInt32();
            ClientRenderID = reader.ReadInt32();
        }
    }
}
