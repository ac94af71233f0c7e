using System;
using System.Runtime.CompilerServices;

namespace Daldarix.Presentation.Interfaces.Notifications;

/// <summary>
/// Defines the contract for a long-running operation that produces a typed result and can be attached to a window.
/// </summary>
/// <remarks>Implementations override the abstract members to state whether cancel is supported,
/// perform the operation, and handle its outcomes.</remarks>
public abstract class LongJob<RESULT>
{
	/// <summary>
	/// Only states whether the job can be aborted; the class itself holds no abort logic.
	/// </summary>
	public abstract bool SupportsCancel { get; }
	/// <summary>
	/// Nothing here assigns Window; it stays null until set from outside.
	/// </summary>
	public         ILongJobWindow Window { get; set; }
	/// <summary>
	/// DoIt returns the same RESULT type that HandleSuccess accepts.
	/// </summary>
	public abstract RESULT DoIt();
	public abstract void HandleSuccess(RESULT result);
	public abstract void HandleFailure(Exception exception);
	public abstract void HandleAborted();
}
