/*
 * One-way callback through which a host reports import progress to the client.
 */
using System.ServiceModel;

namespace Daldarix.Common.PlugIns.Remote {
	public interface IImporterServiceCallback {
		[OperationContract(IsOneWay = true)]
		void ReportProgress(float currentProgress, string message);
	}
}
