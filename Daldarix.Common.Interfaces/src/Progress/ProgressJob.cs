/*
 * Progress job wrapping a private ProgressStack: CreateTask pushes tasks onto the stack, and each
 * stack ProgressEvent is re-raised as ProgressChanged carrying this job, its overall progress and
 * the stack's current task description. The job's own IsIndeterminate flag overrides the stack and
 * makes OverallProgress null. Dispose detaches from the stack and raises Disposing.
 */
using System;

namespace Daldarix.Common.Interfaces.Progress;

public class ProgressJob : IDisposable
{
	private readonly ProgressStack progressStack;

	#region Public Events
	public event EventHandler Disposing;

	public event EventHandler<ProgressUpdateEventArgs> ProgressChanged;
	#endregion

	#region Public Properties
	public string Description { get; set; }

	public Uri    Uri                  { get; set; }
	public AbortionDelegate AbortionDelegate { get; set; }
	public bool             IsIndeterminate { get; set; }

	public ProgressCategories Category { get; set; }

	/// <summary>
	/// Falls back to the job's own Description only when there is no stack.
	/// </summary>
	public string CurrentTaskDescription
	{
		get
		{
			if (progressStack == null)
				return Description;
			return progressStack.CurrentTaskDescription;
		}
	}

	public float? OverallProgress
	{
		get
		{
			// Either the job or the stack being indeterminate yields null instead of a fraction.
			if (IsIndeterminate)
				return null;

			if (progressStack.IsIndeterminate)
				return null;

			return progressStack.OverallProgress;
		}
	}
	#endregion

#region Ctor/Dtor
	#region Ctor
	public ProgressJob()
	{
		progressStack               =  new ProgressStack();
		progressStack.ProgressEvent += progressStack_ProgressEvent;
	}
	#endregion

	private bool _disposed = false;

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// After the first call this returns at once, so Disposing is raised at most once and later
	/// stack events no longer reach ProgressChanged.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (_disposed)
			return;

		progressStack.ProgressEvent -= progressStack_ProgressEvent;

		Disposing?.Invoke(this, EventArgs.Empty);
		_disposed = true;
	}
#endregion

	#region Public Methods
	public ProgressTask CreateTask(float parentProgressWhenFinished, string taskDescription, bool isIndeterminate)
	{
		return progressStack.PushTask(parentProgressWhenFinished, taskDescription, isIndeterminate);
	}
	#endregion

#region Private Methods
	#region Event Handlers
	private void progressStack_ProgressEvent(object sender, ProgressEventArgs eventArgs)
	{
		OnProgressChanged();
	}
	#endregion

	#region Event Dispatchers
	private void OnProgressChanged()
	{
		ProgressChanged?.Invoke(this,
								new ProgressUpdateEventArgs(this,
															IsIndeterminate ? null : OverallProgress,
															progressStack.CurrentTaskDescription));
	}
	#endregion
#endregion
}
