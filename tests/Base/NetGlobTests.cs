/*
 * Exercises glob messaging over TCP and UDP on loopback. Each test builds one glob set, then
 * connects a listener-accepted server socket either to a client glob socket or to a bare socket
 * through which the test writes hand-built frames. Delivery is driven by polling on the test
 * thread or by the shared network listener thread. The message type and the reply type cover the
 * two ways a type is registered, and the stranger type checks that unregistered content is
 * refused. Waits go through WaitUntil or Join with the ten-second timeout, so a stalled connection
 * fails an assertion instead of hanging the run.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Daldarix.Common.Base.Net;
using Xunit;

namespace Daldarix.Tests.Base
{
	/// <summary>
	/// Registered with AddBinarySerializableType, unlike the reply type, so the tests cover both
	/// registrations.
	/// </summary>
	public class NetGlobTestMessage : IBinaryStreamSerializable
	{
		public string Text { get; set; }
		public int Number { get; set; }
		public byte[] Payload { get; set; } = new byte[0];

		/// <summary>
		/// The layout is a length-prefixed UTF-8 string, the number, the payload's byte count, then
		/// the bytes, and Read must consume them in the same order. For Text "first" and no payload
		/// that is 1 + 5 + 4 + 4 = 14 bytes. Payload defaults to an empty array, so an unset
		/// payload writes a zero count; a null Text makes BinaryWriter throw.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			writer.Write(Text);
			writer.Write(Number);
			writer.Write(Payload.Length);
			writer.Write(Payload);
		}

		public void Read(BinaryReader reader)
		{
			Text = reader.ReadString();
			Number = reader.ReadInt32();
			Payload = reader.ReadBytes(reader.ReadInt32());
		}
	}

	/// <summary>
	/// Registered with AddType, and the refusal test frames it as BinaryFormatter output, which
	/// requires the Serializable attribute.
	/// </summary>
	[Serializable]
	public class NetGlobTestReply
	{
		public string Answer { get; set; }
	}

	/// <summary>
	/// A serializable type that no glob set registers; counts how often it is deserialized.
	/// </summary>
	[Serializable]
	public class NetGlobTestStranger
	{
		/// <summary>
		/// Process-wide count raised by the deserialization callback; the refusal test expects it
		/// to stay zero, which holds only while nothing else in the process deserializes this type.
		/// </summary>
		public static int Deserialized;

		[OnDeserialized]
		private void CountDeserialized(StreamingContext context)
		{
			Interlocked.Increment(ref Deserialized);
		}
	}

	public class NetGlobTests
	{
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

		/// <summary>
		/// Both ends of a connection share this one instance, so the type identifiers they write
		/// and read agree; Frame takes its identifier from the same set.
		/// </summary>
		private static NetGlobSet CreateGlobSet()
		{
			NetGlobSet globSet = new NetGlobSet(1);
			globSet.AddBinarySerializableType<NetGlobTestMessage>();
			globSet.AddType<NetGlobTestReply>();
			return globSet;
		}

		/// <summary>
		/// Checks the condition before each 5 ms sleep, so a condition that is already true returns
		/// at once. Conditions here often call PollReceives, so the loop also drives reading and
		/// event dispatch on the test thread.
		/// </summary>
		private static void WaitUntil(Func<bool> condition)
		{
			DateTime end = DateTime.UtcNow + Timeout;
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < end, "timed out");
				Thread.Sleep(5);
			}
		}

		/// <summary>
		/// Listens on a free loopback port and connects to it as the offline renderer's monitor
		/// does: a new socket for each try until the listener is up.
		/// </summary>
		private static (NetGlobSocketTCP server, NetGlobSocketTCP client) Connect(NetGlobSet globSet)
		{
			// AwaitConnectionsOn blocks, so it runs on its own thread. The handler stores the
			// accepted socket, and the Join below both checks that the thread finished in time and
			// makes that store visible here before server is read.
			int port = TCPListener.FindOpenListeningPort(12345);
			TCPListener listener = new TCPListener(globSet);
			NetGlobSocketTCP server = null;
			listener.NewTCPConnection += socket => server = socket;
			Thread listening = new Thread(() => listener.AwaitConnectionsOn(port, true));
			listening.Start();

			NetGlobSocketTCP client = new NetGlobSocketTCP(globSet);
			DateTime end = DateTime.UtcNow + Timeout;
			// Each failed attempt disposes the socket and retries with a new one, pausing 20 ms
			// while the listener thread comes up; the deadline turns a listener that never starts
			// into a failed assertion.
			while (client.ConnectTo(IPAddress.Loopback, port) != NetGlobSocketTCP.ConnectionResult.Success)
			{
				Assert.True(DateTime.UtcNow < end, "could not connect");
				client.Dispose();
				client = new NetGlobSocketTCP(globSet);
				Thread.Sleep(20);
			}

			Assert.True(listening.Join(Timeout));
			Assert.NotNull(server);
			return (server, client);
		}

		/// <summary>
		/// Wraps a connection accepted from a plain socket, so the test controls how the bytes
		/// arrive.
		/// </summary>
		private static (NetGlobSocketTCP server, Socket raw) ConnectRaw(NetGlobSet globSet)
		{
			int port = TCPListener.FindOpenListeningPort(12345);
			TCPListener listener = new TCPListener(globSet);
			NetGlobSocketTCP server = null;
			listener.NewTCPConnection += socket => server = socket;
			Thread listening = new Thread(() => listener.AwaitConnectionsOn(port, true));
			listening.Start();

			Socket raw = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			DateTime end = DateTime.UtcNow + Timeout;
			while (true)
			{
				try
				{
					// Connect throws SocketException until the listener is up, and those are
					// retried until the deadline; any other exception ends the test.
					raw.Connect(IPAddress.Loopback, port);
					break;
				}
				catch (SocketException)
				{
					Assert.True(DateTime.UtcNow < end, "could not connect");
					Thread.Sleep(20);
				}
			}

			Assert.True(listening.Join(Timeout));
			Assert.NotNull(server);
			return (server, raw);
		}

		/// <summary>
		/// The wire form: glob type, payload length, payload.
		/// </summary>
		private static byte[] Frame(NetGlobSet globSet, NetGlobTestMessage message)
		{
			// The identifier takes the first four bytes, as the seek to 4 assumes, and a zero
			// placeholder holds the length slot until the body size is known.
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(globSet.GetType<NetGlobTestMessage>().Identifier);
			writer.Write(0);
			message.Write(writer);
			writer.Flush();
			// Overwrites the placeholder with the total minus the eight header bytes: for "first",
			// Number 1 and no payload, the frame is 22 bytes and the field becomes 14.
			stream.Position = 4;
			writer.Write((int)stream.Length - 8);
			writer.Flush();
			return stream.ToArray();
		}

		[Fact]
		public void GlobSentOverTcpOnLoopbackArrivesWithItsSender()
		{
			NetGlobSet globSet = CreateGlobSet();
			var (server, client) = Connect(globSet);
			try
			{
				NetGlobTestMessage received = null;
				IPAddress source = null;
				server.GetReceiveEvent<NetGlobTestMessage>().Event += (message, address, port) =>
				{
					received = message;
					source = address;
				};

				client.SendGlob(new NetGlobTestMessage { Text = "render started", Number = 42, Payload = new byte[] { 1, 2, 3 } });

				// PollReceives reads and dispatches pending data and returns false once the
				// connection is gone, as the peer-closing test relies on, so a dead connection
				// ends the wait early.
				WaitUntil(() => !server.PollReceives() || received != null);
				Assert.Equal("render started", received.Text);
				Assert.Equal(42, received.Number);
				Assert.Equal(new byte[] { 1, 2, 3 }, received.Payload);
				Assert.Equal(IPAddress.Loopback, source);
			}
			finally
			{
				client.Dispose();
				server.Dispose();
			}
		}

		[Fact]
		public void ListenerThreadDeliversGlobsOfBothKindsBothWays()
		{
			NetGlobSet globSet = CreateGlobSet();
			var (server, client) = Connect(globSet);
			// Starts the shared background reader, so nothing here polls; it is stopped in finally
			// before the sockets are disposed.
			NetworkListener.StartListenerThread();
			try
			{
				// The server answers from inside its receive handler, so one round trip carries
				// the message type one way and the reply type back.
				server.GetReceiveEvent<NetGlobTestMessage>().Event += (message, address, port) =>
					server.SendGlob(new NetGlobTestReply { Answer = message.Text + " acknowledged" });
				string answer = null;
				int answerThread = -1;
				client.GetReceiveEvent<NetGlobTestReply>().Event += (reply, address, port) =>
				{
					answerThread = Thread.CurrentThread.ManagedThreadId;
					answer = reply.Answer;
				};

				client.SendGlob(new NetGlobTestMessage { Text = "stop" });

				WaitUntil(() => answer != null);
				Assert.Equal("stop acknowledged", answer);
				Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, answerThread);
			}
			finally
			{
				NetworkListener.StopListenerThread();
				client.Dispose();
				server.Dispose();
			}
		}

		/// <summary>
		/// The two frames are 22 and 23 bytes, 45 in all. A cut of 3 ends inside the first
		/// identifier, 8 right after the first header, 13 five bytes into the first body, and -4
		/// gives 41, past the first glob and inside the second.
		/// </summary>
		[Theory]
		[InlineData(3)]
		[InlineData(8)]
		[InlineData(13)]
		[InlineData(-4)]
		public void GlobsSplitOverTwoReadsArriveWholeAndOnce(int split)
		{
			NetGlobSet globSet = CreateGlobSet();
			var (server, raw) = ConnectRaw(globSet);
			try
			{
				var received = new System.Collections.Generic.List<NetGlobTestMessage>();
				server.GetReceiveEvent<NetGlobTestMessage>().Event += (message, address, port) => received.Add(message);

				byte[] first = Frame(globSet, new NetGlobTestMessage { Text = "first", Number = 1 });
				byte[] second = Frame(globSet, new NetGlobTestMessage { Text = "second", Number = 2 });
				byte[] both = new byte[first.Length + second.Length];
				first.CopyTo(both, 0);
				second.CopyTo(both, first.Length);

				// A negative split cuts the second glob that many bytes before its end, so the
				// first read holds one whole glob and part of the next.
				int cut = split >= 0 ? split : both.Length + split;
				// Only a cut at or past the first frame's 22 bytes completes a glob early: 1 for a
				// cut of 41, and 0 for cuts of 3, 8 and 13.
				int expectedAfterFirstRead = cut >= first.Length ? 1 : 0;

				// Another test's network listener thread may read in our place; a poll after the
				// bytes are counted waits for that read to be handled.
				raw.Send(both, 0, cut, SocketFlags.None);
				// The leading PollReceives reads on this thread when no listener thread does, and
				// the byte count confirms that every sent byte was taken from the socket.
				WaitUntil(() => server.PollReceives() && server.TotalBytesReceived >= cut && server.PollReceives());
				Assert.Equal(expectedAfterFirstRead, received.Count);

				raw.Send(both, cut, both.Length - cut, SocketFlags.None);
				WaitUntil(() => server.PollReceives() && server.TotalBytesReceived >= both.Length && server.PollReceives());

				// Exactly two, in send order, means the first glob was neither lost at the cut nor
				// delivered again when the remainder arrived.
				Assert.Equal(2, received.Count);
				Assert.Equal("first", received[0].Text);
				Assert.Equal(1, received[0].Number);
				Assert.Equal("second", received[1].Text);
				Assert.Equal(2, received[1].Number);
			}
			finally
			{
				raw.Close();
				server.Dispose();
			}
		}

		[Fact]
		public void GlobHoldingAnUnregisteredTypeIsRefusedAndTheNextGlobStillArrives()
		{
			NetGlobSet globSet = CreateGlobSet();
			var (server, raw) = ConnectRaw(globSet);
			try
			{
				NetGlobTestReply received = null;
				server.GetReceiveEvent<NetGlobTestReply>().Event += (reply, address, port) => received = reply;

				// Both globs are sent as the registered reply type, the first holding another type.
				MemoryStream stream = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(stream);
				// Each glob gets the same header that Frame builds, but its body is
				// BinaryFormatter output; start marks where the glob begins so the length can be
				// patched at start + 4.
				foreach (object glob in new object[] { new NetGlobTestStranger(), new NetGlobTestReply { Answer = "after" } })
				{
					long start = stream.Length;
					writer.Write(globSet.GetType<NetGlobTestReply>().Identifier);
					writer.Write(0);
					writer.Flush();
					new BinaryFormatter().Serialize(stream, glob);
					stream.Position = start + 4;
					writer.Write((int)(stream.Length - start - 8));
					writer.Flush();
					// After the patch the position sits just past the length field, so without
					// this seek the next glob would overwrite this one's body.
					stream.Position = stream.Length;
				}
				raw.Send(stream.ToArray());

				WaitUntil(() => !server.PollReceives() || received != null);
				Assert.Equal("after", received.Answer);
				// The reply arriving shows the stream stayed in step after the refused glob, and a
				// zero count shows the stranger's callback never ran.
				Assert.Equal(0, NetGlobTestStranger.Deserialized);
			}
			finally
			{
				raw.Close();
				server.Dispose();
			}
		}

		[Fact]
		public void GlobLargerThanTheReceiveBufferArrivesWhole()
		{
			NetGlobSet globSet = CreateGlobSet();
			var (server, client) = Connect(globSet);
			try
			{
				byte[] payload = new byte[3 * 1024 * 1024 + 17];
				new Random(7).NextBytes(payload);
				NetGlobTestMessage received = null;
				server.GetReceiveEvent<NetGlobTestMessage>().Event += (message, address, port) => received = message;

				// The send runs on its own thread because a send this large can wait for the
				// reader to drain the socket, while the reader here is PollReceives on the test
				// thread; on one thread each could wait on the other.
				Thread sending = new Thread(() => client.SendGlob(new NetGlobTestMessage { Text = "image", Payload = payload }));
				sending.Start();

				WaitUntil(() => !server.PollReceives() || received != null);
				Assert.True(sending.Join(Timeout));
				Assert.Equal(payload, received.Payload);
			}
			finally
			{
				client.Dispose();
				server.Dispose();
			}
		}

		[Fact]
		public void PeerClosingEndsTheConnectionOnce()
		{
			NetGlobSet globSet = CreateGlobSet();
			var (server, client) = Connect(globSet);
			try
			{
				int killed = 0;
				server.SocketConnectionKilled += socket =>
				{
					killed++;
					Assert.Same(server, socket);
				};

				client.Dispose();

				// After the close is seen, a second poll and a send on the dead connection must
				// not raise the event again, which the count of 1 checks.
				WaitUntil(() => !server.PollReceives());
				Assert.False(server.PollReceives());
				server.SendGlob(new NetGlobTestMessage { Text = "too late" });
				Assert.Equal(1, killed);
			}
			finally
			{
				server.Dispose();
			}
		}

		[Fact]
		public void ConnectingToAPortNobodyListensOnIsNotSuccess()
		{
			// Nothing listens on the reported port, so the connect is refused; the failed client
			// holds no socket, and polling it returns false instead of throwing.
			int port = TCPListener.FindOpenListeningPort(12345);
			using (NetGlobSocketTCP client = new NetGlobSocketTCP(CreateGlobSet()))
			{
				Assert.Equal(NetGlobSocketTCP.ConnectionResult.ConnectionRefused, client.ConnectTo(IPAddress.Loopback, port));
				Assert.Null(client.Socket);
				Assert.False(client.PollReceives());
			}
		}

		[Fact]
		public void UdpReceiveTakesTheNextFreePortAndDeliversDatagrams()
		{
			NetGlobSet globSet = CreateGlobSet();
			using (UdpClient occupant = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
			using (NetGlobSocketUDP refused = new NetGlobSocketUDP(globSet))
			using (NetGlobSocketUDP receiver = new NetGlobSocketUDP(globSet))
			using (NetGlobSocketUDP sender = new NetGlobSocketUDP(globSet))
			{
				int taken = ((IPEndPoint)occupant.Client.LocalEndPoint).Port;

				Assert.Throws<ApplicationException>(() => refused.ReceiveOn(taken, 1));

				// With a count of 1 the occupied port was the only candidate, so binding failed.
				// With 5 the bound port must fall in taken + 1 to taken + 4; for an occupant on
				// port 50000, that is 50001 to 50004.
				receiver.ReceiveOn(taken, 5);
				Assert.InRange(receiver.ReceivePort, taken + 1, taken + 4);

				NetGlobTestMessage received = null;
				receiver.GetReceiveEvent<NetGlobTestMessage>().Event += (message, address, port) => received = message;
				sender.SendGlob(new NetGlobTestMessage { Text = "discovery", Number = 7 }, IPAddress.Loopback, receiver.ReceivePort);

				WaitUntil(() =>
				{
					receiver.DataAvailable();
					return received != null;
				});
				Assert.Equal("discovery", received.Text);
				Assert.Equal(7, received.Number);
			}
		}
	}
}
