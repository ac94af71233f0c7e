/*
 * Defines the messages exchanged with the offline renderer process and registers them in one
 * versioned type set. Each message writes its fields to a BinaryWriter in a fixed order and reads
 * them back in exactly that order, so Write and Read must change together and both processes must
 * agree on them. OfflineRendererProtocol builds the set once, tagged with the protocol version.
 */
using System;
using System.IO;

using Daldarix.Common.Base.Exceptions;
using Daldarix.Cloud.Common;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Base.Net;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Common.Graphics;
using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.Neuray.Mapper.Offline
{
	[Serializable]
	public class CRenderFailure : IBinaryStreamSerializable
	{
		/// <summary>
		/// Written as a 32-bit integer, so the enum values must fit Int32 and mean the same on both
		/// sides.
		/// </summary>
		public RendererErrorCodeEnum ErrorCode { get; set; }
		public string ErrorMessage { get; set; }

		public void Write(BinaryWriter writer)
		{
			writer.Write((Int32)ErrorCode);
			// BinaryWriter.Write(string) prefixes the text with its length, which ReadString uses
			// to know how many bytes follow.
			writer.Write(ErrorMessage);
		}

		public void Read(BinaryReader reader)
		{
			ErrorCode = (RendererErrorCodeEnum)reader.ReadInt32();
			ErrorMessage = reader.ReadString();
		}
	}
	/// <summary>
	/// Save a frame of a completed animation. If this frame consists of multiple passes this will be 
	/// sent once following the LeftOverMemory heartbeat that represents the last pass of an animation for this frame.
	/// This implies that the last frame of an animation must send one Heartbeat of SaveAnimationFrame and one Heartbeat
	/// of saveanimationcomplete, which SaveAnimationFrame postfixed with "_postSave"
	/// </summary>
	[Serializable]
	public class CRenderAnimationFrameCompleted : IBinaryStreamSerializable
	{
		/// <summary>
		/// Sent and read as a single 32-bit integer.
		/// </summary>
		public int AnimationFrame { get; set; }

		public void Write(BinaryWriter writer)
		{
			writer.Write(AnimationFrame);
		}

		public void Read(BinaryReader reader)
		{
			AnimationFrame = reader.ReadInt32();
		}
	}

	[Serializable]
	public class CRenderComplete : IBinaryStreamSerializable
	{
		public string OutputFilename { get; set; }
		public void Write(BinaryWriter writer)
		{
			writer.Write(OutputFilename);
		}

		public void Read(BinaryReader reader)
		{
			OutputFilename = reader.ReadString();
		}
	}

	/// <summary>
	/// Same payload as CRenderComplete, so only the registered type tells a finished save apart
	/// from a finished render.
	/// </summary>
	[Serializable]
	public class CSaveRequestComplete : IBinaryStreamSerializable
	{
		public string OutputFilename { get; set; }
		public void Write(BinaryWriter writer)
		{
			writer.Write(OutputFilename);
		}

		public void Read(BinaryReader reader)
		{
			OutputFilename = reader.ReadString();
		}
	}

	[Serializable]
	public class SRequestThumbnail : IBinaryStreamSerializable
	{

		/// <summary>
		/// Requested thumbnail size, written as x then y.
		/// </summary>
		public Int2 Resolution;

		public void Write(BinaryWriter writer)
		{
			writer.Write(Resolution.x);
			writer.Write(Resolution.y);
		}

		public void Read(BinaryReader reader)
		{
			Resolution.x = reader.ReadInt32();
			Resolution.y = reader.ReadInt32();
		}
	}

	[Serializable]
	public class CThumbnailReply : IBinaryStreamSerializable
	{
		public byte[] ThumbnailImage;
		public Int2 Resolution;

		public void Write(BinaryWriter writer)
		{
			// The byte count goes first so Read knows how many image bytes to take before the two
			// resolution integers.
			writer.Write(ThumbnailImage.Length);
			writer.Write(ThumbnailImage);

			writer.Write(Resolution.x);
			writer.Write(Resolution.y);
		}

		public void Read(BinaryReader reader)
		{
			// Must mirror Write exactly: length, image bytes, then x and y.
			int bufferSize = reader.ReadInt32();
			ThumbnailImage = reader.ReadBytes(bufferSize);

			Resolution.x = reader.ReadInt32();
			Resolution.y = reader.ReadInt32();
		}
	}

	/// <summary>
	/// Carries no payload; receiving this type is itself the request.
	/// </summary>
	[Serializable]
	public class SRequestSaveNow : IBinaryStreamSerializable
	{
		public void Write(BinaryWriter writer)
		{
		}

		public void Read(BinaryReader reader)
		{}
	}
	public static class OfflineRendererProtocol
	{
		/// <summary>
		/// Shared type set used to encode and decode the messages above.
		/// </summary>
		public static NetGlobSet OfflineRendererNetGlobSet;
		public static Int32 OfflineRendererProtocolVersion;

		/// <summary>
		/// Runs once, before first use of either field; the version is assigned first because the
		/// set's constructor takes it.
		/// </summary>
		static OfflineRendererProtocol()
		{
			OfflineRendererProtocolVersion = 11;
			OfflineRendererNetGlobSet = new NetGlobSet(OfflineRendererProtocolVersion);
			// Registered with AddType, while every other message here uses
			// AddBinarySerializableType.
			OfflineRendererNetGlobSet.AddType<SSetRenderDefinitionAndStart>();
			OfflineRendererNetGlobSet.AddBinarySerializableType<SSetPauseRendering>();
			OfflineRendererNetGlobSet.AddBinarySerializableType<CRenderStateChanged>();

			// since heartbeat and animation frame done are both async messages, they
			// contain update information after them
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
	}
}
