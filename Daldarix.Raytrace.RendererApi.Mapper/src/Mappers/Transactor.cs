/*
 * Turns nested pushes into one renderer transaction: the first counted push waits on the renderer
 * mutex and creates the transaction, each push returns a facade over it, and each facade's Dispose
 * pops once. The pop that brings the count to zero releases the mutex, commits, and raises
 * TransactionComplete if any push in the nest asked to broadcast. For example, PushTransaction,
 * then PushNonBroadcastTransaction, then two pops gives counts 1, 2, 1, 0, with one commit and one
 * event.
 */
using System;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
   public class Transactor : ITransactor
   {
      private static readonly ILog log = LogManager.GetLogger();

      public Transactor(IRendererApiProvider rendererApiProvider)
      {
         this.rendererApiProvider = rendererApiProvider;
      }

      #region ITransactor Members

      public IRendererApi Api { get { return rendererApiProvider.RendererApi; } }

      public event EventHandler TransactionComplete;

      void InvokeTransactionComplete(EventArgs e)
      {
         TransactionComplete?.Invoke(this, e);
      }

      /// <summary>
      /// True while at least one counted push has not been popped.
      /// </summary>
      public bool IsLive { get { return transactionCount > 0; } }

      public ITransactionApi PushTransaction()
      {
         return PushTransaction(true);
      }

      public ITransactionApi PushNonBroadcastTransaction()
      {
         return PushTransaction(false);
      }

      /// <summary>
      /// Selects StellarVizApi instead of RendererApi; the outer push and the final pop each read
      /// it to pick which API's mutex to wait on or release.
      /// </summary>
      public bool ForceStellar { get; set; }

      private ITransactionApi PushTransaction(bool broadcastwhendone)
      {
         // Before initialization no mutex is taken and the count is not raised; the facade wraps
         // whatever transaction is stored, and the matching pop returns early.
         if (!rendererApiProvider.IsInitialized)
         {
            return new TransactionApiFacade(this, transactionApi);
         }

         // The mutex is waited on only by the outermost push; nested pushes reuse the lock already
         // held.
         if (transactionCount == 0)
         {
            var currentRendererType = !ForceStellar ? rendererApiProvider.RendererApi : rendererApiProvider.StellarVizApi;
            currentRendererType.RendererMutex.WaitOne(); //--V3090
         }

         ++transactionCount;
         // A single broadcasting push anywhere in the nest makes the final commit raise the event.
         notifyWhenCommitted |= broadcastwhendone;

         if (transactionApi == null)
         {
            // Created lazily on the first counted push and reused by every nested push until the
            // final pop.
            transactionApi = !ForceStellar ? rendererApiProvider.RendererApi.CreateTransaction(null) : rendererApiProvider.StellarVizApi.CreateTransaction(null);
         }

         return new TransactionApiFacade(this, transactionApi);
      }

      public void PopTransaction()
      {
         if (!rendererApiProvider.IsInitialized)
         {
            return;
         }

         // A pop with no counted push outstanding is ignored, so the count never drops below zero.
         if (transactionCount <= 0)
         {
            return;
         }

         --transactionCount;

         if (transactionCount == 0)
         {
            var currentRendererType = !ForceStellar ? rendererApiProvider.RendererApi : rendererApiProvider.StellarVizApi;
            currentRendererType.RendererMutex.ReleaseMutex();

            transactionApi.Commit();
            // Cleared so that the next outermost push creates a fresh transaction.
            transactionApi = null;

            if (notifyWhenCommitted)
            {
               InvokeTransactionComplete(EventArgs.Empty);
            }
            else
            {
               log.DebugFormat("Transaction committed silently.");
            }
            // Reset so the next nest stays silent unless one of its pushes asks to broadcast.
            notifyWhenCommitted = false;
         }
      }

      #endregion

      readonly IRendererApiProvider rendererApiProvider;

      ITransactionApi transactionApi;
      int transactionCount;
      bool notifyWhenCommitted;
   }
}
