/*
 * Base contract with a single round-trip Ping, used to check that a service is reachable.
 */
using System.ServiceModel;

namespace Daldarix.Common.PlugIns.Remote {
	[ServiceContract]
	public interface IPingableService {
		[OperationContract]
		long Ping(long tickCount);
	}
}
