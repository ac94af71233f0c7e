/*
 * Immutable event payloads for progress reporting: one progress step with a message and
 * indeterminate flag, a newly created ProgressJob, and a job update whose overall progress is
 * nullable.
 */
using System;

namespace Daldarix.Common.Interfaces.Progress;

public class ProgressEventArgs : EventArgs
{
	public float Progress { get; }
	public string Message { get; }
	public bool   IsIndeterminate { get; }
	public ProgressEventArgs(float progress, string message, bool isIndeterminate)
	{
		this.Progress      = progress;
		Message         = message;
		IsIndeterminate = isIndeterminate;
	}
}

public class ProgressJobCreatedEventArgs : EventArgs
{
	public ProgressJob ProgressJob { get; }

	public ProgressJobCreatedEventArgs(ProgressJob progressJob) => ProgressJob = progressJob;
}

public class ProgressUpdateEventArgs : EventArgs
{
	public ProgressJob ProgressJob     { get; }
	/// <summary>
	/// Null when there is no measurable progress; ProgressJob passes null whenever it or its stack
	/// is indeterminate.
	/// </summary>
	public float?      OverallProgress { get; }
	public string      Message         { get; }

	public ProgressUpdateEventArgs(ProgressJob progressJob, float? overallProgress, string message)
	{
		ProgressJob     = progressJob;
		OverallProgress = overallProgress;
		Message         = message;
	}
}
