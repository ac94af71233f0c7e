using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Daldarix.Tests.NordaTor
{
	/// <summary>
	/// The coordinator's "BoostHub" as a SignalR 2 client sees it over long polling, on a free port of
	/// 127.0.0.1: it negotiates, connects, hands queued hub calls to the client's polls and records
	/// the hub methods the client invokes. Server-sent events are refused, so the client falls back
	/// to long polling.
	/// </summary>
	internal sealed class LongPollingHub : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly BlockingCollection<string> toClient = new BlockingCollection<string>();
		private int cursor;

		public LongPollingHub()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			listener.Prefixes.Add("http://127.0.0.1:" + Port + "/signalr/");
			listener.Start();
			Task.Run(Serve);
		}

		public int Port { get; }

		/// <summary>
		/// The hub methods the client invoked, in order.
		/// </summary>
		public BlockingCollection<JObject> Invocations { get; } = new BlockingCollection<JObject>();

		public void Call(string method, params object[] args)
		{
			toClient.Add(JsonConvert.SerializeObject(new { H = "BoostHub", M = method, A = args }));
		}

		private async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}

				var _ = Task.Run(() => Answer(context));
			}
		}

		private void Answer(HttpListenerContext context)
		{
			var query = context.Request.QueryString;
			string answer;
			switch (context.Request.Url.Segments.Last())
			{
				case "negotiate":
					answer = JsonConvert.SerializeObject(new
					{
						Url = "/signalr", ConnectionToken = "token", ConnectionId = "node-1", KeepAliveTimeout = (double?)null,
						DisconnectTimeout = 30.0, ConnectionTimeout = 110.0, TryWebSockets = false,
						ProtocolVersion = query["clientProtocol"], TransportConnectTimeout = 5.0, LongPollDelay = 0.0
					});
					break;
				case "connect" when query["transport"] == "longPolling":
					answer = "{\"C\":\"" + cursor + "\",\"S\":1,\"M\":[]}";
					break;
				case "start":
					answer = "{\"Response\":\"started\"}";
					break;
				case "poll":
					toClient.TryTake(out var message, 500);
					answer = "{\"C\":\"" + ++cursor + "\",\"M\":[" + message + "]}";
					break;
				case "send":
					var invocation = JObject.Parse(HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd())["data"]);
					Invocations.Add(invocation);
					answer = "{\"I\":\"" + invocation["I"] + "\"}";
					break;
				case "abort":
					answer = "";
					break;
				default:
					context.Response.StatusCode = 404;
					answer = "";
					break;
			}

			try
			{
				var bytes = Encoding.UTF8.GetBytes(answer);
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				// The client went away (the test ended during a poll).
			}
		}

		public void Dispose()
		{
			listener.Close();
		}
	}
}
