using System;
using System.Net;
using System.Net.Sockets;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Base.Net
{
	/// <summary>
	/// Accepts NetGlob connections on a loopback port and hands each one out through
	/// NewTCPConnection as a connected NetGlobSocketTCP.
	/// </summary>
	public class TCPListener : ISocket
	{
		private readonly NetGlobSet globSet;
		private Socket listenSocket = null;

		public event NewTCPConnectionDelegate NewTCPConnection;

		public Socket Socket
		{
			get
			{
				return listenSocket;
			}
		}

		public TCPListener(NetGlobSet globSet)
		{
			this.globSet = globSet;
		}

		/// <summary>
		/// Blocking: waits for one connection, raises NewTCPConnection for it before returning and
		/// stops listening. Otherwise the NetworkListener thread accepts connections as they come.
		/// A port that cannot be listened on is reported and no connection is made.
		/// </summary>
		public void AwaitConnectionsOn(int port, bool blocking)
		{
			Socket newSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				newSocket.Bind(new IPEndPoint(IPAddress.Loopback, port));
				newSocket.Listen(4);
			}
			catch (SocketException e)
			{
				newSocket.Close();
				ConsoleOutput.Error("Net: Failed to listen on TCP port " + port + ":\n" + e.Message);
				return;
			}

			ConsoleOutput.Print("Net: Listening on TCP port " + port + ".");
			if (!blocking)
			{
				listenSocket = newSocket;
				NetworkListener.AddSocket(this);
				return;
			}

			try
			{
				OnNewConnection(newSocket.Accept());
			}
			catch (SocketException e)
			{
				ConsoleOutput.Error("Net: Failed to accept on TCP port " + port + ":\n" + e.Message);
			}
			finally
			{
				newSocket.Close();
			}
		}

		public void DataAvailable()
		{
			Socket current = listenSocket;
			if (current == null)
				return;

			try
			{
				while (current.Poll(0, SelectMode.SelectRead))
				{
					OnNewConnection(current.Accept());
				}
			}
			catch (SocketException e)
			{
				ConsoleOutput.Error("Net: Failed to accept a TCP connection:\n" + e.Message);
			}
		}

		private void OnNewConnection(Socket connectedSocket)
		{
			NetGlobSocketTCP connection = new NetGlobSocketTCP(globSet, connectedSocket);
			ConsoleOutput.Print("Net: Accepted TCP connection from " + connectedSocket.RemoteEndPoint + ".");
			NewTCPConnection?.Invoke(connection);
		}

		/// <summary>
		/// The first port from startPort up that can be listened on at this moment.
		/// </summary>
		public static int FindOpenListeningPort(int startPort)
		{
			for (int port = startPort; port <= IPEndPoint.MaxPort; port++)
			{
				Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				try
				{
					probe.Bind(new IPEndPoint(IPAddress.Loopback, port));
					return port;
				}
				catch (SocketException)
				{
				}
				finally
				{
					probe.Close();
				}
			}
			throw new ApplicationException("No open TCP port found from " + startPort + " up.");
		}
	}
}
