/*
 * Carries globs over a named pipe. A server or client connection sets pipeStream. SendGlob writes
 * one framed glob at a time. PollReceives keeps one asynchronous read outstanding and passes each
 * completed chunk to the base class parser. A failed write raises SocketConnectionKilled.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Base.Net
{
	public class NetGlobNamedPipe : NetGlobSocket, IDisposable
	{
		PipeStream pipeStream = null;
		/// <summary>
		/// At most one read is outstanding; it stays here across PollReceives calls until it
		/// completes.
		/// </summary>
		IAsyncResult pendingRead = null;
		private const int BufferSize = 65536;

		public NetGlobNamedPipe(NetGlobSet globSet) : base(globSet)
		{
		}

		public bool ConnectAsServer(string pipeName, bool blocking)
		{
			ConsoleOutput.Print("Net: NamedPipe Server Connecting to " + pipeName + ".");
			try
			{
				// Creates the server end with up to 2 instances, byte mode and asynchronous I/O.
				// Byte mode means glob boundaries come only from the glob headers.
				pipeStream = new NamedPipeServerStream(pipeName, 
						PipeDirection.InOut, 2, 
						PipeTransmissionMode.Byte, PipeOptions.Asynchronous, BufferSize, BufferSize);
				if (blocking)
				{
					(pipeStream as NamedPipeServerStream).WaitForConnection();
				}
				else
				{
					(pipeStream as NamedPipeServerStream).BeginWaitForConnection(new AsyncCallback(CompleteWaitForConnection), null);
				}
			}
			catch (IOException e)
			{
				ConsoleOutput.Print("Net: Failed to connect to named pipe " + pipeName + ", aborting and failing:\n" + e.Message);
				pipeStream = null;
				return false;
			}
			
			ConsoleOutput.Print("Net: Successfully connected to pipe " + pipeName + ".");
			// With blocking false this returns true before any client has connected; until then
			// SendGlob and PollReceives do nothing.
			return true;
		}


		private void CompleteWaitForConnection(IAsyncResult ar)
		{
			if (pipeStream is NamedPipeServerStream)
			{
				(pipeStream as NamedPipeServerStream).EndWaitForConnection(ar);
			}
		}

		public bool ConnectAsClient(string pipeName)
		{
			ConsoleOutput.Print("Net: NamedPipe Client Connecting to " + pipeName + ".");
			try
			{
				// "." names the local machine. Connect waits until a server with this pipe name is
				// available.
				pipeStream = new NamedPipeClientStream(
						".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
				(pipeStream as NamedPipeClientStream).Connect();
			}
			catch (IOException e)
			{
				ConsoleOutput.Print("Net: Failed to connect to named pipe " + pipeName + ", aborting and failing:\n" + e.Message);
				pipeStream = null;
				return false;
			}

			ConsoleOutput.Print("Net: Successfully connected to pipe " + pipeName + ".");
			return true;
		}

		public void SendGlob<T>(T glob)
		{
			// Nothing is sent, and no error is given, while the pipe is missing or not yet
			// connected.
			if (pipeStream == null || ! pipeStream.IsConnected)
				return;
			this.SerializeGlobIntoSendBuffer(glob);

			byte[] sendbuffer = Sendbuffer.GetBuffer();

			try
			{
				// Only Sendbuffer.Length bytes are written, because GetBuffer returns the whole
				// underlying array, including unused capacity.
				pipeStream.Write(sendbuffer, 0, (int)this.Sendbuffer.Length);
				pipeStream.Flush();
				TotalBytesSent += this.Sendbuffer.Length;
				TotalGlobsSent++;
				ConsoleOutput.Print("Net: Pipe Sent " + this.Sendbuffer.Length + " bytes.");
			}
			catch (System.IO.IOException)
			{
				ConsoleOutput.Print("Net: Pipe Failed to Send. Considering this to be a disconnect.");
				this.OnSocketConnectionKilled();
				return;
			}
		}

		public void PollReceives()
		{
			int nRead = 0;
			if (pipeStream == null || ! pipeStream.IsConnected)
				return;

			try
			{
				while (true)
				{
					nRead = 0;

					if (pendingRead == null)
					{
						// The length is widened so the read can fill the full 1 MB array. It is
						// cut back to nRead afterwards so the parser sees only the received bytes.
						Recvbuffer.SetLength(NetGlobSocket.BUFFER_SIZE);
						pendingRead = pipeStream.BeginRead(Recvbuffer.GetBuffer(), 0, (int)Recvbuffer.Length, null, null);
					}
					// A read that has not finished is left pending for the next call, so polling
					// never blocks.
					if (!pendingRead.IsCompleted)
						break; // No data yet
					IAsyncResult completedRead = pendingRead;
					pendingRead = null;
					nRead = pipeStream.EndRead(completedRead);
					Recvbuffer.SetLength(nRead);

					ConsoleOutput.Print("Net: Pipe Received " + nRead + " bytes.");
					// A completed read of zero bytes ends the loop.
					if (nRead == 0)
						break; // No data

					TotalBytesReceived += nRead;
					TotalGlobsReceived++;
					// Pipes have no IP source, so handlers receive IPAddress.Any and port 0.
					IPEndPoint e = new IPEndPoint(IPAddress.Any, 0);
					DeserializeGlobFromReceiveBuffer(e);
				}
			}
			catch (System.IO.IOException)
			{
			}
		}

		#region IDisposable Members

		public void DataAvailable()
		{
			PollReceives();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool _disposed = false;

		/// <summary>
		/// The _disposed flag makes repeated calls harmless; the stream is closed only while still
		/// connected, then always disposed and cleared.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			if (disposing)
			{
				if (pipeStream != null)
				{
					if (pipeStream.IsConnected)
					{
						pipeStream.Close();
					}
					pipeStream.Dispose();
					pipeStream = null;
				}
			}
			_disposed = true;
		}
		#endregion
	}
}
