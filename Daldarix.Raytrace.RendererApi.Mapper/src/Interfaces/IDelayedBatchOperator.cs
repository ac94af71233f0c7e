namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using System;
	using Daldarix.Common.Base.General;

	/// <summary>
	/// This is a helpful Queueing device that will store invocations until they are executed.
	/// It will gather identical invocations so only one will be queued for execution.
	/// use GarbageCollect on your renderer, if your invocation contains pointers to hybernated objects
	/// or it will attempt to execute function against deleted objects.
	/// it is up to you when you want to call invocation execution.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IDelayedBatchOperator
	{
		/// <summary>
		/// Will be raised whenever an Invocation is added
		/// </summary>
		event EventHandler InvocationAdded;

		/// <summary>
		/// Adds an operation to the pending operations
		/// </summary>
		/// <param name="identifier">an identifier to discern mutually redundant invocations</param>
		/// <param name="invoker">the operation to invoke</param>
		void Invoke(string identifier, VoidDelegate invoker);

		/// <summary>
		/// Executes all pending operations clearing the stored Invocations
		/// </summary>
		void ExecuteInvocations();

		/// <summary>
		/// Clears the entire contents of the operation invocation storage.
		/// This is potentially useful, if you have destroyed all your pending Invocations
		/// to prevent memory leaks and what not.
		/// </summary>
		void ClearInvocationsEntries();
	}
}
