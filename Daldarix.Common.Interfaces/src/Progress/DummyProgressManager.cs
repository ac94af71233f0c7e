/*
 * Progress manager that does nothing: JobCreated discards every handler so it never fires, and
 * each CreateJob overload ignores its arguments and returns a fresh DummyProgressState.
 */
using System;

namespace Daldarix.Common.Interfaces.Progress;

public class DummyProgressManager : IProgressManager
{
#region Implementation of IProgressManager
	public event EventHandler<ProgressJobCreatedEventArgs> JobCreated
		{
			add { }
			remove { }
		}

		public IProgressState CreateJob(string description)
		{
			// nil ops
			return new DummyProgressState();
		}

		public IProgressState CreateJob(string description, ProgressCategories category)
		{
			// nil ops
			return new DummyProgressState();
		}

		public IProgressState CreateJob(ProgressJob progressJob)
		{
			return new DummyProgressState();
		}
	#endregion
}
