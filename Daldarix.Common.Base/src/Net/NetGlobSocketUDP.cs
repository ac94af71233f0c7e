using System;
using System.Net;
using System.Net.Sockets;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Base.Net
{
	/// <summary>
	/// NetGlob over UDP: each datagram carries whole globs. Receiving starts with ReceiveOn, after
	/// which the NetworkListener thread raises the receive events.
	/// </summary>
	public class NetGlobSocketUDP : NetGlobSocket, ISocket, IDisposable
	{
		private readonly object sendLock = new object();
		private readonly object receiveLock = new object();

		private Socket socket;

		public Socket Socket
		{
			get
			{
				return socket;
			}
		}

		/// <summary>
		/// The port ReceiveOn bound to; 0 before.
		/// </summary>
		public int ReceivePort
		{
			get;
			private set;
		}

		public NetGlobSocketUDP(NetGlobSet globset) : base(globset)
		{
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		}

		public void AllowBroadcast()
		{
			socket.EnableBroadcast = true;
		}

		/// <summary>
		/// Listens on the first free port of port .. port + portCount - 1; throws
		/// ApplicationException when all are taken.
		/// </summary>
		public void ReceiveOn(int port, int portCount)
		{
			// A port someone else listens on counts as taken, whatever the platform's default.
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
			for (int candidate = port; candidate < port + portCount; candidate++)
			{
				try
				{
					socket.Bind(new IPEndPoint(IPAddress.Any, candidate));
				}
				catch (SocketException e) when (e.SocketErrorCode == SocketError.AddressAlreadyInUse)
				{
					continue;
				}

				ReceivePort = candidate;
				NetworkListener.AddSocket(this);
				ConsoleOutput.Print("Net: Receiving UDP on port " + candidate + ".");
				return;
			}
			throw new ApplicationException("No free UDP port from " + port + " to " + (port + portCount - 1) + ".");
		}

		public void SendGlob<T>(T glob, IPAddress address, int port)
		{
			Socket current = socket;
			if (current == null)
				return;

			lock (sendLock)
			{
				this.SerializeGlobIntoSendBuffer(glob);
				try
				{
					current.SendTo(Sendbuffer.GetBuffer(), 0, (int)Sendbuffer.Length, SocketFlags.None, new IPEndPoint(address, port));
					TotalBytesSent += Sendbuffer.Length;
					TotalGlobsSent++;
				}
				catch (SocketException e)
				{
					ConsoleOutput.Print("Net: UDP send to " + address + ":" + port + " failed: " + e.Message);
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}

		/// <summary>
		/// Reads every waiting datagram and raises the receive events with its sender.
		/// </summary>
		public void DataAvailable()
		{
			lock (receiveLock)
			{
				Socket current = socket;
				if (current == null || !current.IsBound)
					return;

				try
				{
					while (current.Available > 0)
					{
						EndPoint source = new IPEndPoint(IPAddress.Any, 0);
						Recvbuffer.SetLength(NetGlobSocket.BUFFER_SIZE);
						int nRead = current.ReceiveFrom(Recvbuffer.GetBuffer(), 0, (int)Recvbuffer.Length, SocketFlags.None, ref source);
						Recvbuffer.SetLength(nRead);

						TotalBytesReceived += nRead;
						TotalGlobsReceived++;
						DeserializeGlobFromReceiveBuffer((IPEndPoint)source);

						// A datagram ends with its last glob; a cut-off rest is not continued by
						// the next datagram, which may come from another sender.
						Unusedbuffer.SetLength(0);
					}
				}
				catch (SocketException e)
				{
					// Windows reports an earlier send to a closed port here as a reset.
					ConsoleOutput.Print("Net: UDP receive failed: " + e.Message);
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool _disposed = false;

		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			if (disposing)
			{
				NetworkListener.RemoveSocket(this);
				if (socket != null)
				{
					socket.Close();
					socket = null;
				}
			}
			_disposed = true;
		}
		#endregion
	}
}
