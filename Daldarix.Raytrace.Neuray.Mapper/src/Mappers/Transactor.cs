/*
 * Nests transactions by counting pushes: the first counted push creates one underlying
 * transaction, later pushes share it, and the pop that brings the count back to zero commits it,
 * drops it and raises TransactionComplete if any push in that nesting asked to broadcast. Before
 * the provider is initialized, pushes hand back a facade over the current transaction without
 * counting and pops do nothing.
 */
using System;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class Transactor : ITransactor
    {
        private static readonly ILog log = LogManager.GetLogger();
        private readonly INeurayProvider neurayProvider;
        private ITransactionApi transactionApi;
        /// <summary>
        /// Nesting depth of outstanding counted pushes; IsLive is true while it is above zero.
        /// </summary>
        private int transactionCount;
        /// <summary>
        /// Sticky across a nesting: one broadcasting push is enough, and it resets only after the
        /// commit.
        /// </summary>
        private bool notifyWhenCommitted;

        public Transactor(INeurayProvider neurayProvider)
        {
            this.neurayProvider = neurayProvider;
        }

        public INeurayApi Api
        {
            get { return neurayProvider.Neuray; }
        }

        public event EventHandler TransactionComplete;

        private void InvokeTransactionComplete(EventArgs e)
        {
            if (TransactionComplete != null) TransactionComplete(this, e);
        }

        public bool IsLive
        {
            get { return transactionCount > 0; }
        }

        public ITransactionApi PushTransaction()
        {
            return PushTransaction(true);
        }

        public ITransactionApi PushNonBroadcastTransaction()
        {
            return PushTransaction(false);
        }

        public bool ForceIray { get; set; }

        private ITransactionApi PushTransaction(bool broadcastwhendone)
        {
            // Gracefully handle the case that we're still initializing.
            if (neurayProvider.IsInitialized == false)
                return new TransactionApiFacade(this, transactionApi);

            ++transactionCount;
            // For example, a non-broadcast push, a broadcast push, then two pops leave this true
            // at the final commit, so the event fires.
            notifyWhenCommitted |= broadcastwhendone;

            if (transactionApi == null)
            {
                // ForceIray is read only when a new transaction is created, so changing it
                // mid-nesting takes effect at the next outermost push.
                transactionApi = ForceIray ? neurayProvider.IRayApi.CreateTransaction(null) : neurayProvider.Neuray.CreateTransaction(null);
            }
            return new TransactionApiFacade(this, transactionApi);
        }

        public void PopTransaction()
        {
            // Gracefully handle the case that we're still initializing.
            if (neurayProvider.IsInitialized == false)
                return;

            // A pop with no counted push outstanding is ignored, so the count never drops below
            // zero and later outermost pops still commit.
            if (transactionCount <= 0)
                return;
            --transactionCount;
            if (transactionCount == 0)
            {
                transactionApi.Commit();
                // Cleared so the next outermost push creates a fresh transaction instead of
                // reusing a committed one.
                transactionApi = null;
                if (notifyWhenCommitted)
                {
                    InvokeTransactionComplete(EventArgs.Empty);
                }
                else
                {
                    log.DebugFormat("Transaction committed silently.");
                }
                notifyWhenCommitted = false;
            }
        }
    }
}
