/*
 * No-op IProgressState: every CreateTask overload ignores its arguments and returns a new
 * DummyProgressTask, SetIsIndeterminate does nothing, and Dispose only records that it ran, so
 * repeated calls are harmless.
 */
using System;

namespace Daldarix.Common.Interfaces.Progress;

public class DummyProgressState : IProgressState
{
	#region Implementation of IProgressState
	public ProgressTask CreateTask(int itemIndex, int itemCount)
	{
		return new DummyProgressTask();
	}

	public void SetIsIndeterminate(bool ii)
	{
		// nil ops
	}

	public ProgressTask CreateTask(int itemIndex, int itemCount, string description)
	{
		return new DummyProgressTask();
	}

	public ProgressTask CreateTask(float parentProgressWhenFinished)
	{
		return new DummyProgressTask();
	}

	public ProgressTask CreateTask(float parentProgressWhenFinished, string description)
	{
		return new DummyProgressTask();
	}

	public ProgressTask CreateTask(float parentProgressWhenFinished, string description, bool isIndeterminate)
	{
		return new DummyProgressTask();
	}

	private bool _disposed = false;
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// The disposing argument is not consulted; the only effect is setting _disposed once.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (_disposed)
			return;

		_disposed = true;
	}
	#endregion
}
