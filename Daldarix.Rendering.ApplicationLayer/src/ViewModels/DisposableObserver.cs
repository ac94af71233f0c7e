/*
 * Pairs a job's Guid with an IDisposable; both stay settable after construction.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
	using System;

	public class DisposableObserver
    {
        public DisposableObserver(Guid jobId, IDisposable disposable)
        {
            this.JobId = jobId;
            this.Disposable = disposable;
        }

        public Guid JobId { get; set; }

        public IDisposable Disposable { get; set; }
    }
}
