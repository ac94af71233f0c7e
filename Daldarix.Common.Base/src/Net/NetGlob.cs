/*
 * Frames typed messages ("globs") over a byte stream and dispatches received ones to per-type
 * events. NetGlobSet gives each registered type an integer identifier equal to its registration
 * order. NetGlobSocket writes each glob as an 8-byte header (identifier, payload length) followed
 * by either the type's own Write output or BinaryFormatter output. On receipt, callers place bytes
 * in Recvbuffer and call DeserializeGlobFromReceiveBuffer, which splits them into frames, carries
 * an incomplete tail over in Unusedbuffer to prepend to the next receive, and raises each decoded
 * glob through the socket's own clone of that type's receive event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Base.Net
{
	/// <summary>
	/// Carries the version given to NetGlobSet; Write and Read move it as a single 4-byte Int32.
	/// </summary>
	[Serializable()]
	public class VersionComm : IBinaryStreamSerializable
	{
		public int Version
		{
			get;
			set;
		}

		#region IBinaryStreamSerializable Members

		public void Write(BinaryWriter writer)
		{
			writer.Write(Version);
		}

		public void Read(BinaryReader reader)
		{
			Version = reader.ReadInt32();
		}
		#endregion
	}

	/// <summary>
	/// Identifiers are plain registration counts, so both ends must register the same types in the
	/// same order to agree on them; VersionComm is registered in the constructor and always takes
	/// identifier 0.
	/// </summary>
	public class NetGlobSet
	{
		public int TypeCount
		{
			get
			{
				return this.identifierToTypeHash.Count;
			}
		}

		private Dictionary<int, NetGlobTypeEntry> identifierToTypeHash
			= new Dictionary<int, NetGlobTypeEntry>();
		private Dictionary<Type, NetGlobTypeEntry> typeToTypeHash
			= new Dictionary<Type, NetGlobTypeEntry>();

		private int version = -1;

		public NetGlobSet(int version)
		{
			this.version = version;
			this.AddBinarySerializableType<VersionComm>();
		}

		/// <summary>
		/// Registers T with no deserializer factory, so its globs travel through BinaryFormatter;
		/// with two types already present it gets identifier 2. Registering the same type twice
		/// makes typeToTypeHash.Add throw ArgumentException.
		/// </summary>
		public void AddType<T>()
		{
			NetGlobTypeEntry entry = new NetGlobTypeEntry();
			entry.Identifier = this.identifierToTypeHash.Count;
			entry.Type = typeof(T);
			entry.ReceiveEventStructure = new ReceiveGlobEventStructure<T>();
			entry.DeserializerFactory = null;
			identifierToTypeHash.Add(entry.Identifier, entry);
			typeToTypeHash.Add(entry.Type, entry);
		}

		/// <summary>
		/// Registers T with a factory that creates it through new() on receipt and fills it with
		/// T.Read, bypassing BinaryFormatter.
		/// </summary>
		public void AddBinarySerializableType<T>() where T:IBinaryStreamSerializable,new()
		{
			NetGlobTypeEntry entry = new NetGlobTypeEntry();
			entry.Identifier = this.identifierToTypeHash.Count;
			entry.Type = typeof(T);
			entry.ReceiveEventStructure = new ReceiveGlobEventStructure<T>();
			entry.DeserializerFactory = new ConstructorFactory<IBinaryStreamSerializable,T>();
			identifierToTypeHash.Add(entry.Identifier, entry);
			typeToTypeHash.Add(entry.Type, entry);
		}

		/// <summary>
		/// Returns null for an unknown identifier instead of throwing, which
		/// DoSingleGlobDeserialization relies on to skip such frames.
		/// </summary>
		public NetGlobTypeEntry GetType(int ident)
		{
			if (identifierToTypeHash.ContainsKey(ident))
				return identifierToTypeHash[ident];
			else
				return null;
		}

		public NetGlobTypeEntry GetType<T>()
		{
			return GetType(typeof(T));
		}

		public NetGlobTypeEntry GetType(Type t)
		{
			if (typeToTypeHash.ContainsKey(t))
				return typeToTypeHash[t];
			else
				return null;
		}

		public VersionComm BuildVersionComm()
		{
			VersionComm vc = new VersionComm();
			vc.Version = this.version;
			return vc;
		}
	}

	/// <summary>
	/// ReceiveEventStructure here is only a template; each NetGlobSocket clones it, so handlers
	/// attach per socket.
	/// </summary>
	public class NetGlobTypeEntry
	{
		public Type Type
		{
			get;
			set;
		}
		public int Identifier
		{
			get;
			set;
		}
		public IFactory<IBinaryStreamSerializable> DeserializerFactory
		{
			get;
			set;
		}
		public ReceiveGlobEventStructureBaseClass ReceiveEventStructure
		{
			get;
			set;
		}

		public override string ToString()
		{
			return Type.FullName;
		}
	}

	/// <summary>
	/// Lets the binary formatter create only the glob type, the types its serialized fields are
	/// declared with, and types derived from those; any other type is refused.
	/// </summary>
	internal class NetGlobTypeBinder : SerializationBinder
	{
		private readonly HashSet<Type> allowed = new HashSet<Type>();

		public NetGlobTypeBinder(Type globType)
		{
			Allow(globType);
		}

		/// <summary>
		/// HashSet.Add returns false for a type already seen, which ends recursion on
		/// self-referencing types. Array element types, generic arguments and every
		/// non-[NonSerialized] instance field of each class in the hierarchy are admitted, stopping
		/// at the core library assembly.
		/// </summary>
		private void Allow(Type type)
		{
			if (type == null || !allowed.Add(type))
				return;
			Allow(type.GetElementType());
			foreach (Type argument in type.GetGenericArguments())
				Allow(argument);
			// Framework types are taken as they are; their own fields are not followed.
			for (Type t = type; t != null && t.Assembly != typeof(object).Assembly; t = t.BaseType)
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!field.IsNotSerialized)
						Allow(field.FieldType);
		}

		/// <summary>
		/// Accepts a type if it is assignable to any admitted type except object, which is excluded
		/// because every type is assignable to it. For a field declared as Base holding a Derived,
		/// Derived passes and is then admitted with its own fields for later records in the same
		/// stream.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(typeName + ", " + assemblyName);
			if (type == null || !allowed.Any(a => a != typeof(object) && a.IsAssignableFrom(type)))
				throw new SerializationException("Type " + typeName + " is not allowed in this network glob");
			Allow(type);
			return type;
		}
	}

	public abstract class ReceiveGlobEventStructureBaseClass : ICloneable
	{
		public abstract void OnEventTypeReceived(object o, IPAddress sourceaddress, int sourceport);
		public abstract object Clone();
	}

	public class ReceiveGlobEventStructure<T>: ReceiveGlobEventStructureBaseClass
	{
		public delegate void ReceiveEventEventDelegate(T eventdata, IPAddress sourceaddress, int sourceport);
		public event ReceiveEventEventDelegate Event;

		public override void OnEventTypeReceived(object glob, IPAddress sourceaddress, int sourceport)
		{
			Event?.Invoke((T)glob, sourceaddress, sourceport);
		}

		/// <summary>
		/// Returns a fresh structure with no subscribers rather than copying handlers.
		/// </summary>
		public override object Clone()
		{
			return new ReceiveGlobEventStructure<T>();
		}
	}

	public class NetGlobSocket
	{
		/// <summary>
		/// Only the initial capacity of each MemoryStream; they grow past it if a frame is larger.
		/// </summary>
		protected const int BUFFER_SIZE = 1048576; // 1MB

		protected NetGlobSet GlobSet
		{
			get;
			set;
		}
		protected ReceiveGlobEventStructureBaseClass[] EventStructures
		{
			get;
			set;
		}

		protected MemoryStream Sendbuffer
		{
			get;
			set;
		}
		protected BinaryWriter Sendbufferwriter
		{
			get;
			set;
		}
		protected MemoryStream Recvbuffer
		{
			get;
			set;
		}
		protected BinaryReader Recvbufferreader
		{
			get;
			set;
		}
		protected System.Runtime.Serialization.Formatters.Binary.BinaryFormatter Binaryformatter
		{
			get;
			set;
		}
		/// <summary>
		/// Holds the bytes of an incomplete trailing frame between receives; Tempbuffer joins those
		/// bytes with the next receive.
		/// </summary>
		protected MemoryStream Unusedbuffer
		{
			get;
			set;
		}
		protected BinaryWriter Unusedbufferwriter
		{
			get;
			set;
		}
		protected MemoryStream Tempbuffer
		{
			get;
			set;
		}
		protected BinaryReader Tempbufferreader
		{
			get;
			set;
		}
		protected BinaryWriter Tempbufferwriter
		{
			get;
			set;
		}

		// Statistics
		public long TotalBytesSent
		{
			get;
			protected set;
		}
		public long TotalBytesReceived
		{
			get;
			protected set;
		}
		public int TotalGlobsSent
		{
			get;
			protected set;
		}
		public int TotalGlobsReceived
		{
			get;
			protected set;
		}

		public delegate void SocketConnectionKilledDelegate(NetGlobSocket socket);
		public event SocketConnectionKilledDelegate SocketConnectionKilled;
		protected void OnSocketConnectionKilled()
		{
			if (SocketConnectionKilled != null)
				SocketConnectionKilled(this);
		}

		public NetGlobSocket(NetGlobSet globset)
		{
			GlobSet = globset;
			// The array is indexed by identifier and sized once, so all types must be registered
			// before a socket is built.
			EventStructures = new ReceiveGlobEventStructureBaseClass[this.GlobSet.TypeCount];
			GlobSet.GetType();
			for (int i = 0; i < this.GlobSet.TypeCount; i++)
			{
				EventStructures[i] = this.GlobSet.GetType(i).ReceiveEventStructure.Clone() as ReceiveGlobEventStructureBaseClass;
			}

			Sendbuffer = new MemoryStream(BUFFER_SIZE);
			Sendbufferwriter = new BinaryWriter(Sendbuffer);
			Recvbuffer = new MemoryStream(BUFFER_SIZE);
			Recvbufferreader = new BinaryReader(Recvbuffer);
			Unusedbuffer = new MemoryStream(BUFFER_SIZE);
			Unusedbufferwriter = new BinaryWriter(Unusedbuffer);
			Tempbuffer = new MemoryStream(BUFFER_SIZE);
			Tempbufferreader = new BinaryReader(Tempbuffer);
			Tempbufferwriter = new BinaryWriter(Tempbuffer);
			Binaryformatter = new BinaryFormatter();
			// Simple writes assembly names without version, so both ends can differ in assembly
			// version.
			Binaryformatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
			Binaryformatter.TypeFormat = System.Runtime.Serialization.Formatters.FormatterTypeStyle.TypesWhenNeeded;

			TotalBytesSent = 0;
			TotalBytesReceived = 0;
			TotalGlobsReceived = 0;
			TotalGlobsSent = 0;

		}

		#region Send/Receive Members

		/*
		 * Accesses the receiver event structure for the specified network data type.
		 */
		public ReceiveGlobEventStructure<T> GetReceiveEvent<T>()
		{
			// T must be registered in the set; GetType<T> returns null otherwise.
			return (ReceiveGlobEventStructure<T>)EventStructures[GlobSet.GetType<T>().Identifier];
		}

		/// <summary>
		/// For a 12-byte payload the buffer ends as 20 bytes and the length field holds 12.
		/// </summary>
		protected void SerializeGlobIntoSendBuffer<T>(T glob)
		{
			int type = GlobSet.GetType<T>().Identifier;
			
			Sendbuffer.Seek(0, SeekOrigin.Begin);
			Sendbuffer.SetLength(0);

			Sendbufferwriter.Write(type); // The glob type
			Sendbufferwriter.Write(0); // Temporary value we'll replace

			IBinaryStreamSerializable asDataInStream = glob as IBinaryStreamSerializable;
			// The glob's own Write is used only for types registered through
			// AddBinarySerializableType, matching the reader, which decides by the factory alone.
			if (GlobSet.GetType(type).DeserializerFactory != null && asDataInStream != null)
			{
				asDataInStream.Write(Sendbufferwriter);
			}
			else
			{
				Binaryformatter.Serialize(Sendbuffer, glob);
			}

			int globsize = (int)Sendbuffer.Length - 8;

			Sendbuffer.Seek(4, SeekOrigin.Begin);
			Sendbufferwriter.Write(globsize); // The total length
			// Writing the 4-byte length leaves the position at 8, so this moves it to 8 +
			// globsize, the end of the frame.
			Sendbuffer.Seek(globsize, SeekOrigin.Current); // Just in case we've somehow lost track of it
		}

		/// <summary>
		/// Recvbuffer.Length must equal the number of received bytes, since everything up to it is
		/// parsed.
		/// </summary>
		protected void DeserializeGlobFromReceiveBuffer(IPEndPoint outendpoint)
		{
			int tempoffset = 0;
			Recvbuffer.Seek(0, SeekOrigin.Begin);

			if (Unusedbuffer.Length > 0)
			{
				Tempbuffer.SetLength(0);
				Tempbuffer.Seek(0, SeekOrigin.Begin);
				Tempbufferwriter.Write(Unusedbuffer.GetBuffer(), 0, (int)Unusedbuffer.Length);
				Tempbufferwriter.Write(Recvbuffer.GetBuffer(), 0, (int)Recvbuffer.Length);
				Tempbufferwriter.Flush();

				// Cleared before parsing so DeserializeSingleGlob can store a new incomplete tail
				// here.
				Unusedbuffer.Seek(0, SeekOrigin.Begin);
				Unusedbuffer.SetLength(0);

				Tempbuffer.Seek(0, SeekOrigin.Begin);

				while (DeserializeSingleGlob(Tempbuffer, Tempbufferreader, outendpoint, ref tempoffset));
			}
			else
			{
				while (DeserializeSingleGlob(Recvbuffer, Recvbufferreader, outendpoint, ref tempoffset));
			}
		}

		private bool DeserializeSingleGlob(MemoryStream readstream, BinaryReader reader,
			IPEndPoint outendpoint, ref int currentoffset)
		{
			// Returns true while frames remain and false once the data is consumed, incomplete or
			// corrupt, which ends the caller's while loop.
			int remainingbytes=(int)(readstream.Length)-currentoffset;
			if (remainingbytes <= 0)
			{
				return false;
			}
			else if (remainingbytes < 8)
			{
				// Not enough remaining for a header -> save remaining bytes for later
				Unusedbuffer.SetLength(0);
				Unusedbuffer.Seek(0, SeekOrigin.Begin);
				Unusedbufferwriter.Write(readstream.GetBuffer(), currentoffset, remainingbytes);
				return false;
			}
			readstream.Seek(currentoffset, SeekOrigin.Begin);
			int type = reader.ReadInt32();
			int size = reader.ReadInt32();
			if (size < 0)
			{
				// Corrupt header -> drop the remaining bytes
				return false;
			}
			// With 30 bytes remaining and size 25, 25 > 22, so all 30 bytes, header included, are
			// kept for the next pass.
			if (size > remainingbytes - 8)
			{
				// Not enough space for the rest of the glob -> save everything remaining for later
				Unusedbuffer.SetLength(0);
				Unusedbuffer.Seek(0, SeekOrigin.Begin);
				Unusedbufferwriter.Write(readstream.GetBuffer(), currentoffset, remainingbytes);
				return false;
			}

			// The offset advances by the header's size before decoding, so the next frame start
			// does not depend on how many bytes the decoder consumed; the seek below restores it.
			currentoffset += 8 + size;

			DoSingleGlobDeserialization(readstream, reader, outendpoint, type, size);

			readstream.Seek(currentoffset, SeekOrigin.Begin);

			return true;
		}

		private void DoSingleGlobDeserialization(MemoryStream readstream, BinaryReader reader,
			IPEndPoint outendpoint, int type, int size)
		{
			// An unknown identifier skips only this frame, since the offset has already moved past
			// it.
			NetGlobTypeEntry entry = GlobSet.GetType(type);
			if (entry == null)
			{
				ConsoleOutput.Error("Network glob of unknown type " + type.ToString() + " received!");
				return;
			}
			try
			{
				object deserializedObject = null;
				if (entry.DeserializerFactory == null)
				{
					// If there's no factory reader, do a binary formatter read operation, limited to
					// the types the entry's type is made of
					Binaryformatter.Binder = new NetGlobTypeBinder(entry.Type);
					deserializedObject = Binaryformatter.Deserialize(readstream);
				}
				else
				{
					// Otherwise, construct a new, deserialize and process like above
					deserializedObject = entry.DeserializerFactory.Generate();
					((IBinaryStreamSerializable)deserializedObject).Read(reader);
				}
				try
				{
					// Identifiers double as indices into EventStructures.
					this.EventStructures[type].OnEventTypeReceived(deserializedObject, outendpoint.Address, outendpoint.Port);
				}
				catch (Exception e)
				{
					// Handler exceptions are reported and do not stop the remaining frames;
					// exceptions other than SerializationException from decoding leave this
					// method.
					NetworkListener.OnExceptionOccured(e, "Network Exception on event type: " + entry.Type.ToString());
				}
			}
			catch (System.Runtime.Serialization.SerializationException e)
			{
				ConsoleOutput.Error("Network Serialization error for type " 
						+ type.ToString() + "!:\n" + e.Message);
			}
		}

		/// <summary>
		/// Returns the first resolved address, or IPAddress.None when the lookup yields none or
		/// throws SocketException.
		/// </summary>
		public static IPAddress GetHostNameIP(string hostname)
		{
			try
			{
				IPAddress[] list =  Dns.GetHostAddresses(hostname);

				for (int i = 0; i < list.Length; i++)
				{
					return list[i]; // The first address returned is generally the closest match in
							// the case where multiple interes have IPs in the network.
				}
				return IPAddress.None;
			}
			catch (SocketException)
			{
				return IPAddress.None;
			}
		}

		

		#endregion
	}
}
