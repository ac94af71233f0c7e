/*
 * Runs a work handler on a cancellable BackgroundWorker. Run must come before IsBusy or Stop,
 * because the worker is only created in Run. Stop then waits for the worker to finish before
 * calling the Cleanup hook.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace Daldarix.QueueServer.Common
{
	internal class ProcessorThread
	{
		protected DoWorkEventHandler WorkHandler { get; set; }

		protected BackgroundWorker InternalThread { get; private set; }
		protected Interfaces.IQueueEngine Engine;

		public bool IsBusy { get { return this.InternalThread.IsBusy; } }

		internal ProcessorThread(Interfaces.IQueueEngine queueEngine)
		{
			this.Engine = queueEngine;
		}

		internal void Stop()
		{
			// CancelAsync only sets CancellationPending, so the wait loop below ends only once
			// WorkHandler notices that flag and returns.
			if (this.InternalThread.IsBusy)
			{
				InternalThread.CancelAsync();
			}

			// Make sure our thread's dead - or close enough.
			while (this.InternalThread.IsBusy)
			{
				Thread.Sleep(TimeSpan.FromMilliseconds(50));
			}

			InternalThread.Dispose();

			Cleanup();
		}

		internal void Run()
		{
			InternalThread = new BackgroundWorker();
			InternalThread.WorkerSupportsCancellation = true;
			InternalThread.WorkerReportsProgress = true;
			InternalThread.DoWork += WorkHandler;

			InternalThread.RunWorkerAsync();
		}

		protected virtual void Cleanup()
		{
		}
	}
}
