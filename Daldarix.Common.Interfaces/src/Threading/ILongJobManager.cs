/*
 * Declares how callers hand work to a long-job runner. The RunLongJob overloads take the work
 * delegate plus optional success, failure and cancel callbacks, in both plain and result-returning
 * forms, and each overload returns an ILongJob handle. CancelLongJob, IsActive and the JobComplete
 * event let callers stop and observe jobs, and EnableThreading is a settable switch.
 */
using Daldarix.Common.Base.General;
using System;
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Threading
{
	[Obfuscation(Exclude = true)]
	public interface ILongJobManager : INotifyPropertyChanged
	{
		ILongJob RunLongJob(LongJobDelegate doIt);
		ILongJob RunLongJob(LongJobDelegate doIt,
							VoidDelegate succeeded);
		ILongJob RunLongJob(LongJobDelegate doIt,
							VoidDelegate succeeded,
							LongJobFailedDelegate failed);
		ILongJob RunLongJob(LongJobDelegate doIt,
							VoidDelegate succeeded,
							LongJobFailedDelegate failed,
							VoidDelegate canceled);
		ILongJob RunLongJob<TResult>(LongJobDelegate<TResult> doIt,
									LongJobSucceededDelegate<TResult> succeeded);
		ILongJob RunLongJob<TResult>(LongJobDelegate<TResult> doIt,
									LongJobSucceededDelegate<TResult> succeeded,
									LongJobFailedDelegate failed);
		ILongJob RunLongJob<TResult>(LongJobDelegate<TResult> doIt,
									LongJobSucceededDelegate<TResult> succeeded,
									LongJobFailedDelegate failed,
									VoidDelegate canceled);
		/// <summary>
		/// CancelLongJob takes no argument, so it does not identify which returned ILongJob it acts
		/// on.
		/// </summary>
		void CancelLongJob();
		bool EnableThreading { get; set; }
		bool IsActive { get; }
		event EventHandler<EventArgs> JobComplete;
	}
	/// <summary>
	/// In the generic overloads, the value returned by LongJobDelegate&lt;RESULT&gt; has the same
	/// type that LongJobSucceededDelegate&lt;RESULT&gt; receives. Failures arrive as an Exception
	/// through LongJobFailedDelegate.
	/// </summary>
	public delegate void LongJobDelegate();
	public delegate void LongJobFailedDelegate(Exception exception);
	public delegate RESULT LongJobDelegate<RESULT>();
	public delegate void LongJobSucceededDelegate<RESULT>(RESULT result);
}
