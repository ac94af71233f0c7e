namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System;
    using System.Reflection;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// Interface to inject as a transaction source.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ITransactor
    {
        /// <summary>
        /// Gets a value indicating whether this transactor is active.
        /// </summary>
        bool IsLive { get; }

        /// <summary>
        /// Gets the neuray api instance.
        /// </summary>
        INeurayApi Api { get; }

        /// <summary>
        /// Occurs when a transaction is complete.
        /// </summary>
        event EventHandler TransactionComplete;

        /// <summary>
        /// Pushes a new transaction.
        /// </summary>
        /// <returns>The new transaction.</returns>
        ITransactionApi PushTransaction();

        /// <summary>
        /// Pushes a new transaction that is guaranteed not to be broadcasted to other connected processes.
        /// </summary>
        /// <returns>A new local transaction.</returns>
        ITransactionApi PushNonBroadcastTransaction();

        /// <summary>
        /// Pops the current transaction.
        /// </summary>
        void PopTransaction();
    }
}
