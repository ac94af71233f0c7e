/*
 * Finds peers on the local network by UDP broadcast. A serving side announces its payload once on
 * start, answers each CDiscoveryQuery with an SDiscoveryResponse, and broadcasts an
 * SDiscoveryShutdown when it stops. A looking side broadcasts one query and turns the responses
 * and shutdown notices it receives into NewBroadcasterEvent and RemovedBroadcasterEvent. Both
 * sides share one socket field, so an instance is either serving or looking. StartServing or
 * StartLooking must run before SendDiscoveryBroadcast, and Shutdown or Dispose releases the
 * socket. All messages go through the shared DiscoveryProtocol glob set.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Base.Net
{
	public sealed class BroadcastDiscoveryService : IDisposable
	{
		private static readonly ILog log = LogManager.GetLogger();

		/// <summary>
		/// The single socket used by whichever of StartServing or StartLooking ran last; it is null
		/// before either and after Shutdown.
		/// </summary>
		private NetGlobSocketUDP
			socket = null;

		/// <summary>
		/// Set only by StartServing, so Shutdown sends a removal notice only for a serving
		/// instance, and only once.
		/// </summary>
		private bool isServing = false;
		/// <summary>
		/// Port the start announcement went to; Shutdown broadcasts the removal notice to the same
		/// port.
		/// </summary>
		private int servingClientPort = 0;

		public delegate void BroadcasterNewDelegate(IPEndPoint address, string payload);
		public event BroadcasterNewDelegate NewBroadcasterEvent;
		private void InvokeNewBroadcasterEvent(IPEndPoint address, string payload)
		{
			NewBroadcasterEvent?.Invoke(address, payload);
		}

		public delegate void BroadcasterRemovedDelegate(IPEndPoint address);
		public event BroadcasterRemovedDelegate RemovedBroadcasterEvent;
		private void InvokeRemovedBroadcasterEvent(IPEndPoint address)
		{
			RemovedBroadcasterEvent?.Invoke(address);
		}

		public string Payload { get; set; }
		public Func<string> PayloadGenerator { get; set; }

		/// <summary>
		/// A non-empty fixed Payload wins over the generator. With neither, the result is null, and
		/// callers then send no announcement or reply.
		/// </summary>
		private string GetCurrentPayload()
		{
			if (!String.IsNullOrEmpty(Payload))
				return Payload;
			if(PayloadGenerator != null)
				return PayloadGenerator();
			return null;
		}

		public BroadcastDiscoveryService()
		{
		}

		public void StartServing(int clientPort, int serverPort)
		{
			// The payload is read once here and reused for both the log line and the start
			// announcement.
			string currentPayload = GetCurrentPayload();

			socket = new NetGlobSocketUDP(DiscoveryProtocol.DiscoveryNetGlobSet);
			socket.AllowBroadcast();
			try
			{
				socket.ReceiveOn(serverPort, 1);
				log.Info($"Broadcast Discovery service running on port {serverPort} with current payload '{currentPayload}'.");
			}
			catch (SocketException e)
			{
				log.Info("Broadcast Discovery service failed to initialize its socket: " + e.Message);
			}
			catch (ApplicationException)
			{
				log.Info("Broadcast Discovery service failed to find a socket port to listen on.");
			}

			// The announcement advertises serverPort, the port this side receives queries on,
			// rather than the socket's sending port.
			if (! String.IsNullOrEmpty(currentPayload))
			{
				SDiscoveryResponse outdata = new SDiscoveryResponse();
				outdata.Payload = currentPayload;
				outdata.TargetPort = serverPort;
				socket.SendGlob(outdata, IPAddress.Broadcast, clientPort);
			}

			// From here on, queries received on serverPort are answered by Recv_DiscoveryQuery.
			socket.GetReceiveEvent<CDiscoveryQuery>().Event += Recv_DiscoveryQuery;
			servingClientPort = clientPort;

			isServing = true;
		}

		/// <summary>
		/// Uses socket.ReceivePort, so StartServing or StartLooking must already have created the
		/// socket; an empty payload returns without sending.
		/// </summary>
		public void SendDiscoveryBroadcast(int listenerPort)
		{
			string currentPayload = GetCurrentPayload();
			if (String.IsNullOrEmpty(currentPayload))
				return;

			SDiscoveryResponse outdata = new SDiscoveryResponse()
			{
				Payload = currentPayload,
				TargetPort = socket.ReceivePort
			};
			socket.SendGlob(outdata, IPAddress.Broadcast, listenerPort);
		}

		public void StartLooking(int listenerPort, int serverPort)
		{
			log.Info($"Broadcast Discovery looking for services on port {serverPort}");
			socket = new NetGlobSocketUDP(DiscoveryProtocol.DiscoveryNetGlobSet);
			socket.AllowBroadcast();
			try
			{
				// Subscribing before the query is sent means handlers are already attached when
				// the first responses come back.
				socket.ReceiveOn(listenerPort, 1);

				CDiscoveryQuery outdata = new CDiscoveryQuery();

				socket.GetReceiveEvent<SDiscoveryResponse>().Event += Recv_DiscoveryResponse;
				socket.GetReceiveEvent<SDiscoveryShutdown>().Event += Recv_DiscoveryShutdown;
				socket.SendGlob(outdata, IPAddress.Broadcast, serverPort);
			}
			catch (SocketException e)
			{
				log.Warn($"Broadcast discovery service could not listen on the intended port '{listenerPort}' and will " +
					$"not be able to respond, due to '{e.Message}'.");
			}
			catch (ApplicationException)
			{
				log.Warn($"Broadcast discovery service could not listen on the intended port '{listenerPort}' and will " +
					"not be able to respond.");
			}
		}

		/// <summary>
		/// Safe to call repeatedly: the null check returns early once the socket has been disposed
		/// and cleared.
		/// </summary>
		public void Shutdown()
		{
			if (socket == null)
				return;

			log.Info("Broadcast Discovery shutting down.");
			if (isServing)
			{
				SDiscoveryShutdown outdata = new SDiscoveryShutdown();
				outdata.TargetPort = socket.ReceivePort;
				socket.SendGlob(outdata, IPAddress.Broadcast, servingClientPort);
				isServing = false;
			}

			socket.Dispose();
			socket = null;
		}

		private void Recv_DiscoveryResponse(SDiscoveryResponse eventdata, IPAddress sourceaddress, int sourceport)
		{
			log.Info($"Broadcast Discovery received a new broadcast, from {sourceaddress}, payload '{eventdata.Payload}'.");
			// The endpoint pairs the sender's address with the port it advertised in TargetPort,
			// not the UDP source port, so subscribers get the port the server listens on.
			InvokeNewBroadcasterEvent(new IPEndPoint(sourceaddress, eventdata.TargetPort), eventdata.Payload);
		}

		private void Recv_DiscoveryShutdown(SDiscoveryShutdown eventdata, IPAddress sourceaddress, int sourceport)
		{
			log.Info($"Broadcast Discovery received a removal broadcast, from {sourceaddress}.");
			// The removed endpoint is built the same way as in Recv_DiscoveryResponse, so
			// subscribers can match it against the one they were given on discovery.
			InvokeRemovedBroadcasterEvent(new IPEndPoint(sourceaddress, eventdata.TargetPort));
		}

		private void Recv_DiscoveryQuery(CDiscoveryQuery eventdata, IPAddress sourceaddress, int sourceport)
		{
			string currentPayload = GetCurrentPayload();
			if (! String.IsNullOrEmpty(currentPayload))
			{
				log.Info($"Broadcast Discovery received a query broadcast, from {sourceaddress}; replying with payload '{currentPayload}'.");
				SDiscoveryResponse outdata = new SDiscoveryResponse();
				if (socket != null)
					outdata.TargetPort = socket.ReceivePort;
				outdata.Payload = currentPayload;
				// The reply is unicast back to the querying address and source port instead of
				// being broadcast.
				socket.SendGlob(outdata, sourceaddress, sourceport);
			}
			else
			{
				log.Info($"Broadcast Discovery received a query broadcast, from {sourceaddress}; current payload is empty, so no response is sent.");
			}
		}

		/// <summary>
		/// Releases the socket without sending a shutdown notice; call Shutdown first to tell
		/// listeners this server is leaving.
		/// </summary>
		public void Dispose()
		{
			socket?.Dispose();
		}
	}


	/// <summary>
	/// Carries no body, so on the wire a query is just the 8-byte glob header whose type identifier
	/// marks it.
	/// </summary>
	public class CDiscoveryQuery : IBinaryStreamSerializable
	{
		public void Write(BinaryWriter writer) { }
		public void Read(BinaryReader reader) { }
	}

	public class SDiscoveryResponse : IBinaryStreamSerializable
	{
		public int TargetPort { get; set; }
		public string Payload { get; set; }

		/// <summary>
		/// BinaryWriter writes the string with a length prefix. For example, TargetPort 36980 with
		/// Payload "abc" gives 4 + 1 + 3 = 8 body bytes. A null Payload makes BinaryWriter throw,
		/// so only non-empty payloads are sent.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			writer.Write(TargetPort);
			writer.Write(Payload);
		}

		public void Read(BinaryReader reader)
		{
			TargetPort = reader.ReadInt32();
			Payload = reader.ReadString();
		}
	}

	public class SDiscoveryShutdown : IBinaryStreamSerializable
	{
		public int TargetPort { get; set; }

		public void Write(BinaryWriter writer)
		{
			writer.Write(TargetPort);
		}

		public void Read(BinaryReader reader)
		{
			TargetPort = reader.ReadInt32();
		}
	}

	/// <summary>
	/// Builds the glob set that both ends must share. Identifiers follow registration order:
	/// VersionComm 0, CDiscoveryQuery 1, SDiscoveryResponse 2, SDiscoveryShutdown 3.
	/// </summary>
	public static class DiscoveryProtocol
	{
		public const int DiscoveryPortServers = 36980;
		public const int DiscoveryPortListeners = 36981;

		public const int DiscoveryProtocolVersion = 1;

		public static NetGlobSet DiscoveryNetGlobSet
		{
			get;
			set;
		}

		static DiscoveryProtocol()
		{
			DiscoveryNetGlobSet = new NetGlobSet(DiscoveryProtocolVersion);

			DiscoveryNetGlobSet.AddBinarySerializableType<CDiscoveryQuery>();
			DiscoveryNetGlobSet.AddBinarySerializableType<SDiscoveryResponse>();
			DiscoveryNetGlobSet.AddBinarySerializableType<SDiscoveryShutdown>();
		}
	}
}
