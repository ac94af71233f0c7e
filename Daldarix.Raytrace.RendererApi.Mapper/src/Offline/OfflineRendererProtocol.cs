/*
 * Defines the message types of the offline renderer protocol and registers them in one shared
 * NetGlobSet, which a static constructor builds with the protocol version. Most messages implement
 * IBinaryStreamSerializable: Write puts their fields on a BinaryWriter, and Read must take them
 * back in exactly the same order and types. The render definition message does not implement that
 * interface and is registered with AddType instead. Two request messages carry no fields at all.
 */
using System;
using System.IO;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Net;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.RenderOutputSettings.Settings;

namespace Daldarix.Raytrace.RendererApi.Mapper.Offline
{
    /// <summary>
    /// Holds the device configuration and output settings. It has no Write or Read of its own,
    /// which is why the static constructor registers it with AddType rather than the binary path.
    /// </summary>
    [Serializable]
    public class SSetRenderDefinitionAndStart
    {
        public RenderDeviceConfiguration DeviceConfiguration { get; set; }
        public Daldarix.RenderOutputSettings.Settings.RenderOutputSettings RenderOutputSettings { get; set; }
    }

    [Serializable]
    public class SSetPauseRendering : IBinaryStreamSerializable
    {
        #region properties
        
        public bool Pause { get; set; }
        
        #endregion

        #region IBinaryStreamSerializable members

        public void Write(BinaryWriter writer)
        {
            // A bool takes one byte, so Read must consume exactly that one byte.
            writer.Write(Pause);
        }

        public void Read(BinaryReader reader)
        {
            Pause = reader.ReadBoolean();
        }

        #endregion
    }

	/// <summary>
	/// Carries no payload: Write and Read do nothing, so the message has no body.
	/// </summary>
	[Serializable]
    public class SRequestStop : IBinaryStreamSerializable
    {
	    public void Write(BinaryWriter writer)
	    {

	    }

	    public void Read(BinaryReader reader)
	    {
	    }
    }

    [Serializable]
    public class CRenderStateChanged : IBinaryStreamSerializable
    {
        #region properties
        
        public JobStatus CurrentState { get; set; }
        
        #endregion

        #region IBinaryStreamSerializable members

        public void Write(BinaryWriter writer)
        {
            // Sends the enum member name rather than its number, so both sides must share the same
            // JobStatus names. Renaming a member breaks reading, and an unknown name makes
            // Enum.Parse throw ArgumentException.
            writer.Write(CurrentState.ToString());
        }

        public void Read(BinaryReader reader)
        {
            CurrentState = (JobStatus)Enum.Parse(typeof(JobStatus), reader.ReadString());
        }

        #endregion
    }

	[Serializable]
    public class IterationUpdate : IBinaryStreamSerializable
    {
        #region properties

        public int Frames { get; set; }

        #endregion

        #region IBinaryStreamSerializable members

        public void Write(BinaryWriter writer)
        {
            // Written as a four-byte little-endian Int32, which ReadInt32 mirrors.
            writer.Write(Frames);
        }

        public void Read(BinaryReader reader)
        {
            Frames = reader.ReadInt32();
        }

        #endregion
    }

    [Serializable]
    public class ResolutionUpdate : IBinaryStreamSerializable
    {
        #region properties

        public Int2 Resolution { get; set; }

        #endregion

        #region IBinaryStreamSerializable members

        public void Write(BinaryWriter writer)
        {
            // X and then Y are written as Int32 values, eight bytes in all, and Read rebuilds the
            // pair in that same order.
            writer.Write(Resolution.X);
            writer.Write(Resolution.Y);
        }

        public void Read(BinaryReader reader)
        {
            var x = reader.ReadInt32();
            var y = reader.ReadInt32();
            Resolution = new Int2(x, y);
        }

        #endregion
    }

    [Serializable]
    public class CRenderProgressChanged : IBinaryStreamSerializable
    {
        #region properties
        public float CurrentProgress { get; set; }
        public TimeSpan ElapsedTime { get; set; }
        
        #endregion

        #region IBinaryStreamSerializable members

        public void Write(BinaryWriter writer)
        {
            writer.Write(CurrentProgress);
            // The duration goes out as its tick count in 100-nanosecond units, so 1.5 seconds
            // becomes 15,000,000. FromTicks restores it exactly.
            writer.Write(ElapsedTime.Ticks);
        }

        public void Read(BinaryReader reader)
        {
            CurrentProgress = reader.ReadSingle();
            ElapsedTime = TimeSpan.FromTicks(reader.ReadInt64());
        }

        #endregion
    }

    [Serializable]
    public class CRenderFailure : IBinaryStreamSerializable
    {
        #region properties

        public RendererErrorCodeEnum ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

        #endregion

        #region IBinaryStreamSerializable members

        public void Write(BinaryWriter writer)
        {
            // The code goes out as its int value and is cast back without checking that it names a
            // defined member. ErrorMessage must not be null, because BinaryWriter.Write(string)
            // throws ArgumentNullException on null.
            writer.Write((int)ErrorCode);
            writer.Write(ErrorMessage);
        }

        public void Read(BinaryReader reader)
        {
            ErrorCode = (RendererErrorCodeEnum)reader.ReadInt32();
            ErrorMessage = reader.ReadString();
        }

        #endregion
    }

    [Serializable]
    public class CRenderAnimationFrameCompleted : IBinaryStreamSerializable
    {
        #region properties

        public int AnimationFrame { get; set; }

        #endregion

        #region IBinaryStreamSerializable members

        public void Write(BinaryWriter writer)
        {
            writer.Write(AnimationFrame);
        }

        public void Read(BinaryReader reader)
        {
            AnimationFrame = reader.ReadInt32();
        }

        #endregion
    }

    [Serializable]
    public class CRenderComplete : IBinaryStreamSerializable
    {
        #region properties

        public string OutputDirectory { get; set; }

        public System.Collections.Generic.List<string> OutputFilenames { get; set; } = new System.Collections.Generic.List<string>();

        #endregion

        #region IBinaryStreamSerializable members

        public void Write(BinaryWriter writer)
        {
            // The layout is the file count, then each filename in list order, then the directory.
            // For two files the stream holds 2, both names and the directory string.
            // OutputDirectory must be non-null when written.
            writer.Write(OutputFilenames.Count);

            foreach(string outputfile in OutputFilenames)
            {
                writer.Write(outputfile);
            }
            writer.Write(OutputDirectory);
        }

        public void Read(BinaryReader reader)
        {
            // Read adds to the existing list, which starts empty on a newly created message. The
            // count read first bounds the loop.
            int numFiles = reader.ReadInt32();

            for (int idx = 0; idx < numFiles; ++idx)
            {
                OutputFilenames.Add(reader.ReadString());
            }

            OutputDirectory = reader.ReadString();
        }

        #endregion
    }

    [Serializable]
    public class CSaveRequestComplete : IBinaryStreamSerializable
    {
        #region properties

        public string OutputFilename { get; set; }

        #endregion

        #region IBinaryStreamSerializable members

        public void Write(BinaryWriter writer)
        {
            writer.Write(OutputFilename);
        }

        public void Read(BinaryReader reader)
        {
            OutputFilename = reader.ReadString();
        }

        #endregion
    }

    [Serializable]
    public class SRequestThumbnail : IBinaryStreamSerializable
    {
        #region properties
        public Int2 Resolution { get; set; }

        #endregion

        #region IBinaryStreamSerializable members

        public void Write(BinaryWriter writer)
        {
            // Writes the two coordinates as Int32 values, and Read fills X and Y in that same
            // order.
            writer.Write(Resolution.x);
            writer.Write(Resolution.y);
        }

        public void Read(BinaryReader reader)
        {
	        Resolution = new Int2
	        {
		        X = reader.ReadInt32(),
		        Y = reader.ReadInt32()
	        };
        }

        #endregion
    }

    [Serializable]
    public class CThumbnailReply : IBinaryStreamSerializable
    {
        #region properties

        public byte[] ThumbnailImage { get; set; }
        public Int2 Resolution { get; set; }

        #endregion

        #region IBinaryStreamSerializable members

        public void Write(BinaryWriter writer)
        {
            // The byte length goes first so Read knows how many bytes to take, and ThumbnailImage
            // must be set or Length throws. A 1,024-byte image is sent as 1024, then the bytes,
            // then the two resolution values.
            writer.Write(ThumbnailImage.Length);
            writer.Write(ThumbnailImage);
            writer.Write(Resolution.x);
            writer.Write(Resolution.y);
        }

        public void Read(BinaryReader reader)
        {
            int size = reader.ReadInt32();
            // ReadBytes returns fewer bytes than asked for if the stream ends early, so a short
            // array means the input was cut off.
            ThumbnailImage = reader.ReadBytes(size);
            Resolution = new Int2
	        {
		        X = reader.ReadInt32(),
		        Y = reader.ReadInt32()
	        };
        }

        #endregion
    }
    /// <summary>
    /// Like SRequestStop, this message has no fields, and its Write and Read do nothing.
    /// </summary>
    [Serializable]
    public class SRequestSaveNow : IBinaryStreamSerializable
    {
        #region properties

        #endregion

        #region IBinaryStreamSerializable members

        public void Write(BinaryWriter writer)
        {
	        
        }

        public void Read(BinaryReader reader)
        {
			
        }

        #endregion
    }
    public static class OfflineRendererProtocol
    {
        #region constants

        /// <summary>
        /// Passed to the NetGlobSet constructor as the version of this message set.
        /// </summary>
        public const int OfflineRendererProtocolVersion = 11;

        #endregion

        #region properties

        /// <summary>
        /// The setter is public, so replacing the set drops the registrations the static
        /// constructor made.
        /// </summary>
        public static NetGlobSet OfflineRendererNetGlobSet { get; set; }

        #endregion

        #region ctors and dtor

        /// <summary>
        /// Runs once, before the first use of OfflineRendererProtocol, so the set is filled before
        /// any caller reads OfflineRendererNetGlobSet.
        /// </summary>
        static OfflineRendererProtocol()
        {
            OfflineRendererNetGlobSet = new NetGlobSet(OfflineRendererProtocolVersion);

            OfflineRendererNetGlobSet.AddType<SSetRenderDefinitionAndStart>();
            OfflineRendererNetGlobSet.AddBinarySerializableType<SSetPauseRendering>();

            OfflineRendererNetGlobSet.AddBinarySerializableType<CRenderStateChanged>();
            OfflineRendererNetGlobSet.AddBinarySerializableType<CRenderProgressChanged>();
            OfflineRendererNetGlobSet.AddBinarySerializableType<CRenderFailure>();
            OfflineRendererNetGlobSet.AddBinarySerializableType<ResolutionUpdate>();
            OfflineRendererNetGlobSet.AddBinarySerializableType<IterationUpdate>();
            OfflineRendererNetGlobSet.AddBinarySerializableType<CRenderComplete>();
            OfflineRendererNetGlobSet.AddBinarySerializableType<CSaveRequestComplete>();
            OfflineRendererNetGlobSet.AddBinarySerializableType<SRequestThumbnail>();
            OfflineRendererNetGlobSet.AddBinarySerializableType<CThumbnailReply>();
            OfflineRendererNetGlobSet.AddBinarySerializableType<SRequestSaveNow>();
			OfflineRendererNetGlobSet.AddBinarySerializableType<SRequestStop>();
			OfflineRendererNetGlobSet.AddBinarySerializableType<CRenderAnimationFrameCompleted>();
        }
        #endregion
    }
}
