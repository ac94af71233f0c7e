namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	using System;
	using Daldarix.Common.Interfaces.Raytrace;

	/// <summary>
	/// Provides a mechanism to command IRendererApi Transactions.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface ITransactor
	{
		/// <summary>
		/// Provides a status of the api actions.
		/// </summary>
		bool IsLive { get; }

		/// <summary>
		/// Provides the Api in use.
		/// </summary>
		IRendererApi Api { get; }

		/// <summary>
		/// Will be raised whenever a transaction is completed.
		/// </summary>
		event EventHandler TransactionComplete;

		/// <summary>
		/// Pushes a transaction waiting for masters to establish the bandwidth and then causing it all to enter at once.
		/// </summary>
		/// <returns>a transaction to utilize.</returns>
		ITransactionApi PushTransaction();

		/// <summary>
		/// Pushes a transaction immediatly slowing the current thread while it occurs.
		/// </summary>
		/// <returns>a transaction.</returns>
		ITransactionApi PushNonBroadcastTransaction();

		/// <summary>
		/// Pops the current transaction off the stack.
		/// </summary>
		void PopTransaction();
	}
}
