/*
 * Wraps a WCF ChannelFactory for a pingable contract so that creating a channel retries until the
 * service answers a Ping or the binding's OpenTimeout passes. The constructor picks a duplex or
 * plain factory from the contract's ServiceContract attribute and raises MaxItemsInObjectGraph on
 * each operation; each replacement factory built during retries gets the same limit. Dispose
 * closes the factory, falling back to Abort if closing fails.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;

using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.PlugIns.Remote {
	public class SafeStartupChannelFactory<TContract> : IDisposable
		where TContract : IPingableService {

		private static readonly ILog Log = LogManager.GetLogger(typeof(SafeStartupChannelFactory<TContract>));

		private readonly Binding binding;
		private readonly System.ServiceModel.EndpointAddress endpointAddress;
		/// <summary>
		/// Kept together with callbackObject so a replacement factory can be built the same way
		/// during retries.
		/// </summary>
		private readonly bool isDuplex;
		private readonly object callbackObject;

		private ChannelFactory<TContract> factory;

		private bool _disposed;

		/// <summary>
		/// Throws ArgumentException when the contract declares a CallbackContract and no callback
		/// object of that type is given; for plain contracts the callback argument is ignored.
		/// </summary>
		public SafeStartupChannelFactory(Binding binding, System.ServiceModel.EndpointAddress endpointAddress, object callbackObject = null) {
			var contractAttribute = Attribute.GetCustomAttribute(typeof(TContract), typeof(ServiceContractAttribute)) as ServiceContractAttribute;
			if (contractAttribute.CallbackContract != null) {
				this.isDuplex = true;
				if (callbackObject == null || !contractAttribute.CallbackContract.IsInstanceOfType(callbackObject)) {
					throw new ArgumentException(typeof(TContract).Name + " is a Duplex ServiceContract; you must provide a valid callback object!");
				}
				this.callbackObject = callbackObject;
			}
			else {
				this.isDuplex = false;
			}

			this.binding = binding;
			this.endpointAddress = endpointAddress;

			this.factory = this.isDuplex ? new DuplexChannelFactory<TContract>(this.callbackObject, binding, endpointAddress) : new ChannelFactory<TContract>(binding, endpointAddress);

			foreach (DataContractSerializerOperationBehavior behavior in factory.Endpoint.Contract.Operations.Select(operation => operation.Behaviors.Find<DataContractSerializerOperationBehavior>())) {
				// allow many entities (assembly, solid, face, edge, vertex, ...)
				behavior.MaxItemsInObjectGraph = int.MaxValue;
			}
		}

		private static void RaiseMaxItemsInObjectGraph(ChannelFactory<TContract> channelFactory) {
			foreach (DataContractSerializerOperationBehavior behavior in channelFactory.Endpoint.Contract.Operations.Select(operation => operation.Behaviors.Find<DataContractSerializerOperationBehavior>())) {
				behavior.MaxItemsInObjectGraph = int.MaxValue;
			}
		}

		public TContract CreateChannel() {
			Log.Debug("Connecting to " + endpointAddress.Uri + " ...");

			TContract channel = default(TContract);

			// we have to use a manually implemented Timeout, since we need to catch the exceptions.
			long startWaitMillis = (long)binding.OpenTimeout.TotalMilliseconds;

			long startTick = Environment.TickCount;
			// Polls every 333 ms, so the importer binding's 30-second OpenTimeout allows about 90
			// attempts. While the factory is Opening, no new attempt is made and the loop only
			// waits.
			while (factory.State != CommunicationState.Opened) {
				if (factory.State != CommunicationState.Opening) {
					// catching "Endpoint not found" scenarios...
					try {
						channel = factory.CreateChannel();
						// Ping forces a real connection, so a missing endpoint shows up here as
						// EndpointNotFoundException rather than on the caller's first call. Any
						// other exception is not caught and leaves CreateChannel.
						channel.Ping(Environment.TickCount);

						break;
					}
					catch (EndpointNotFoundException) {
						// Recreate the channel; ChannelFactory seems to be broken when it comes to "Reset".
						factory.Abort(); // -> ChannelFactory cannot be "reset"!
						// An aborted factory cannot be opened again, so a new one is built with
						// the same binding, address and callback.
						factory = isDuplex ? new DuplexChannelFactory<TContract>(callbackObject, binding, endpointAddress) : new ChannelFactory<TContract>(binding, endpointAddress);
						RaiseMaxItemsInObjectGraph(factory);
					}
				}

				if (Environment.TickCount - startTick > startWaitMillis) {
					factory.Abort();
					throw new EndpointNotFoundException("Endpoint not found; Retried for " + startWaitMillis + "ms.");
				}

				Log.Debug("Waiting for Service to come up...");
				Thread.Sleep(333); // Wait for Service...
			}

			// Reached without a channel when the loop ends because the factory became Opened
			// without a ping succeeding in this loop, for example after waiting while it was
			// Opening.
			if (channel == null) {
				channel = factory.CreateChannel();
			}

			Log.Debug("Connected.");

			return channel;
		}

		#region IDisposable Members

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The flag turns repeated calls into no-ops. A Close that fails with a communication or
		/// timeout error falls back to Abort, so the factory is still torn down.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (this._disposed) {
				return;
			}

			try {
				factory.Close();
			}
			catch (CommunicationException) {
				factory.Abort();
			}
			catch (TimeoutException) {
				factory.Abort();
			}

			Log.Debug("Disconnected from " + endpointAddress.Uri + " .");

			this._disposed = true;
		}

		#endregion IDisposable Members
	}
}
