using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Base.Net
{
	/// <summary>
	/// One background thread that waits on every open NetGlob socket and tells the owner when
	/// data has arrived, so receive events are raised on that thread. Starts and stops are
	/// counted: the thread runs from the first start until as many stops have followed.
	/// </summary>
	public static class NetworkListener
	{
		private const int SelectTimeoutMicroseconds = 10000;

		private static readonly object syncRoot = new object();
		private static readonly List<ISocket> sockets = new List<ISocket>();

		private static Thread listenerThread;
		private static ListenerRun currentRun;
		private static int startCount;

		private class ListenerRun
		{
			public volatile bool Stop;
		}

		public static void StartListenerThread()
		{
			lock (syncRoot)
			{
				startCount++;
				if (listenerThread != null)
					return;

				currentRun = new ListenerRun();
				listenerThread = new Thread(Listen);
				listenerThread.IsBackground = true;
				listenerThread.Name = "NetGlob network listener";
				listenerThread.Start(currentRun);
			}
		}

		/// <summary>
		/// Returns once the thread has ended, unless called from the listener thread itself.
		/// </summary>
		public static void StopListenerThread()
		{
			Thread thread;
			lock (syncRoot)
			{
				if (startCount == 0)
					return;
				startCount--;
				if (startCount > 0)
					return;

				currentRun.Stop = true;
				thread = listenerThread;
				listenerThread = null;
				currentRun = null;
			}

			if (thread != Thread.CurrentThread)
				thread.Join();
		}

		/// <summary>
		/// Reports an exception thrown while a received glob was handled; listening goes on.
		/// </summary>
		public static void OnExceptionOccured(Exception e, string message)
		{
			ConsoleOutput.Error(message + ":\n" + e);
		}

		internal static void AddSocket(ISocket socket)
		{
			lock (syncRoot)
			{
				if (!sockets.Contains(socket))
					sockets.Add(socket);
			}
		}

		internal static void RemoveSocket(ISocket socket)
		{
			lock (syncRoot)
			{
				sockets.Remove(socket);
			}
		}

		private static void Listen(object state)
		{
			ListenerRun run = (ListenerRun)state;
			while (!run.Stop)
			{
				List<Socket> readable = new List<Socket>();
				Dictionary<Socket, ISocket> owners = new Dictionary<Socket, ISocket>();
				lock (syncRoot)
				{
					foreach (ISocket owner in sockets)
					{
						Socket socket = owner.Socket;
						if (socket != null && !owners.ContainsKey(socket))
						{
							readable.Add(socket);
							owners.Add(socket, owner);
						}
					}
				}

				if (readable.Count == 0)
				{
					Thread.Sleep(SelectTimeoutMicroseconds / 1000);
					continue;
				}

				try
				{
					Socket.Select(readable, null, null, SelectTimeoutMicroseconds);
				}
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
				{
					// A socket was closed while we waited; its owner has unregistered it by the
					// next round.
					Thread.Sleep(SelectTimeoutMicroseconds / 1000);
					continue;
				}

				foreach (Socket socket in readable)
				{
					try
					{
						owners[socket].DataAvailable();
					}
					catch (Exception e)
					{
						OnExceptionOccured(e, "Network Exception while receiving");
					}
				}
			}
		}
	}
}
