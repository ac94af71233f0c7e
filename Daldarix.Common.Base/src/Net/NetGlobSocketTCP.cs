using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Base.Net
{
	/// <summary>
	/// A NetGlob connection over TCP. Once connected it is registered with the NetworkListener,
	/// whose thread raises the receive events; PollReceives does the same on the caller's thread.
	/// </summary>
	public class NetGlobSocketTCP : NetGlobSocket, ISocket, IDisposable
	{
		/// <summary>
		/// SUCCESS and CONNECTION_ESTABLISHED are other names for Success.
		/// </summary>
		public enum ConnectionResult
		{
			Success,
			ConnectionRefused,
			Failed,
			SUCCESS = Success,
			CONNECTION_ESTABLISHED = Success
		}

		private readonly object sendLock = new object();
		private readonly object receiveLock = new object();

		private Socket socket = null;
		private IPEndPoint remoteEndPoint = null;
		private int closed = 0;

		public Socket Socket
		{
			get
			{
				return socket;
			}
		}

		public NetGlobSocketTCP(NetGlobSet globset) : base(globset)
		{
		}

		/// <summary>
		/// Wraps a connection accepted by a TCPListener.
		/// </summary>
		internal NetGlobSocketTCP(NetGlobSet globset, Socket connectedSocket) : base(globset)
		{
			Attach(connectedSocket);
		}

		public ConnectionResult ConnectTo(IPAddress address, int port)
		{
			if (socket != null)
				throw new InvalidOperationException("NetGlobSocketTCP is already connected.");

			Socket newSocket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				newSocket.Connect(address, port);
			}
			catch (SocketException e)
			{
				newSocket.Close();
				ConsoleOutput.Print("Net: TCP connection to " + address + ":" + port + " failed: " + e.Message);
				if (e.SocketErrorCode == SocketError.ConnectionRefused)
					return ConnectionResult.ConnectionRefused;
				return ConnectionResult.Failed;
			}

			Attach(newSocket);
			ConsoleOutput.Print("Net: TCP connected to " + address + ":" + port + ".");
			return ConnectionResult.Success;
		}

		private void Attach(Socket connectedSocket)
		{
			connectedSocket.NoDelay = true;
			remoteEndPoint = (IPEndPoint)connectedSocket.RemoteEndPoint;
			socket = connectedSocket;
			NetworkListener.AddSocket(this);
		}

		/// <summary>
		/// Does nothing without a connection; a failed send counts as a lost connection.
		/// </summary>
		public void SendGlob<T>(T glob)
		{
			Socket current = socket;
			if (current == null)
				return;

			lock (sendLock)
			{
				this.SerializeGlobIntoSendBuffer(glob);

				byte[] sendbuffer = Sendbuffer.GetBuffer();
				int length = (int)Sendbuffer.Length;
				try
				{
					int sent = 0;
					while (sent < length)
					{
						sent += current.Send(sendbuffer, sent, length - sent, SocketFlags.None);
					}
					TotalBytesSent += length;
					TotalGlobsSent++;
				}
				catch (SocketException)
				{
					ConsoleOutput.Print("Net: TCP Failed to Send. Considering this to be a disconnect.");
					KillConnection();
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}

		/// <summary>
		/// Reads whatever has arrived and raises the receive events for each complete glob; a glob
		/// cut off at the end of a read is finished by a later one. Returns false once the
		/// connection is gone.
		/// </summary>
		public bool PollReceives()
		{
			lock (receiveLock)
			{
				Socket current = socket;
				if (current == null)
					return false;

				try
				{
					while (current.Poll(0, SelectMode.SelectRead))
					{
						Recvbuffer.SetLength(NetGlobSocket.BUFFER_SIZE);
						int nRead = current.Receive(Recvbuffer.GetBuffer(), 0, (int)Recvbuffer.Length, SocketFlags.None);
						if (nRead == 0)
						{
							// Readable with nothing to read: the other side has closed.
							Recvbuffer.SetLength(0);
							KillConnection();
							return false;
						}
						Recvbuffer.SetLength(nRead);

						TotalBytesReceived += nRead;
						TotalGlobsReceived++;
						DeserializeGlobFromReceiveBuffer(remoteEndPoint);

						if (socket == null)
							return false;
					}
				}
				catch (SocketException)
				{
					KillConnection();
					return false;
				}
				catch (ObjectDisposedException)
				{
					return false;
				}
			}
			return true;
		}

		private void KillConnection()
		{
			if (!Close())
				return;

			ConsoleOutput.Print("Net: TCP connection to " + remoteEndPoint + " lost.");
			this.OnSocketConnectionKilled();
		}

		/// <summary>
		/// True for the call that actually closed the socket.
		/// </summary>
		private bool Close()
		{
			if (Interlocked.Exchange(ref closed, 1) == 1)
				return false;

			Socket current = socket;
			socket = null;
			NetworkListener.RemoveSocket(this);
			if (current != null)
			{
				try
				{
					current.Shutdown(SocketShutdown.Both);
				}
				catch (SocketException)
				{
				}
				current.Close();
			}
			return true;
		}

		#region IDisposable Members

		public void DataAvailable()
		{
			PollReceives();
		}

		/// <summary>
		/// Closes the connection without raising SocketConnectionKilled.
		/// </summary>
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
				Close();
			}
			_disposed = true;
		}
		#endregion
	}
}
