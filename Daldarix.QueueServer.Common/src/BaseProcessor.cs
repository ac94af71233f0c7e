using System;
using System.Threading;
using Daldarix.Cloud.Common;
using MindTouch.Xml;

namespace Daldarix.QueueServer.Common
{
    /// <summary>
    /// Base for queue processors: holds the current job, lazily built metrics and the completion
    /// callbacks that subclasses fire once a job ends.
    /// </summary>
    public abstract class BaseProcessor : Daldarix.QueueServer.Common.Interfaces.IProcessor
    {
        #region Fields
        private ProcessorMetrics processorMetrics;

        #endregion Fields

        #region Properties
        protected JobInfo CurrentJob { get; set; }
        /// <summary>
        /// Created on first use so the metrics are typed by the concrete subclass, not by this
        /// base.
        /// </summary>
        protected ProcessorMetrics ProcessorMetrics => processorMetrics??
            (processorMetrics = new ProcessorMetrics(GetType()));
        public WaitHandle WaitHandle { get; protected set; }

        #endregion Properties

        #region Methods
        public abstract void Kill();

        #endregion Methods

        public Action<JobInfo> ProcessComplete { get; set; }

        public Action<JobInfo> ProcessFailed { get; set; }
        public Action<JobInfo> ProcessFailedNoLicense { get; set; }

        public Action<JobInfo> ProcessAborted { get; set; }

        public virtual void Start(JobInfo jobInfo)
        {
            CurrentJob = jobInfo;
            // Metrics are attached to the job here, so every later metric or end status lands on
            // the job as well.
            CurrentJob.AddProcessorMetrics(ProcessorMetrics);

            // A fresh unsignalled handle per start, so a waiter never sees a signal left from an
            // earlier job.
            WaitHandle = new AutoResetEvent(false);
        }

        public virtual ProcessorStatus GetStatus()
        {
            // Null before any Start call, since CurrentJob is unset until then.
            return CurrentJob?.ProcessorStatus;
        }

        public void AddExternalMetrics(string description, Exception ex)
        {
            var commandDescription = new XDoc("external-metrics")
                .Start("description").Value(description).End();

            // Fill in the exception.
            if (ex != null)
            {
                commandDescription.Add(WrapException(ex));
            }

            AddCustomMetrics(commandDescription);
        }

        protected virtual void InvokeProcessComplete()
        {
            // Metrics are finalised before the callback, so a handler that reads them sees the end
            // time and exit status.
            FinalizeMetrics(ProcessorExitStatus.Success);
            ProcessComplete?.Invoke(CurrentJob);
        }

        protected virtual void InvokeProcessFailed()
        {
            InvokeProcessFailed(null);
        }

        protected virtual void InvokeProcessFailed(Exception ex)
        {
            if (ex != null)
            {
                // The exception goes in before finalising, so it sits in the same metrics set the
                // failure callback sees.
                AddCustomMetrics(WrapException(ex));
            }

            FinalizeMetrics(ProcessorExitStatus.Failure);
            ProcessFailed?.Invoke(CurrentJob);
        }

        protected virtual void InvokeProcessFailedNoLicense()
        {
            FinalizeMetrics(ProcessorExitStatus.Failure);
            ProcessFailedNoLicense?.Invoke(CurrentJob);
        }

        protected virtual void InvokeProcessAborted()
        {
            FinalizeMetrics(ProcessorExitStatus.Aborted);
            // Metrics are finalised even with no job, but the abort callback only runs when a job
            // exists.
            if (CurrentJob != null)
            {
                ProcessAborted?.Invoke(CurrentJob);
            }
        }

        /// <summary>
        ///    Adds a new piece of metrics for a process, job, or related issue.
        /// </summary>
        /// <param name="metrics">Metrics to append; should be of the form &lt;metrics ...&gt;content&lt;/metrics&gt;</param>
        protected void AddCustomMetrics(XDoc metrics)
        {
            // Every custom metric gets a UTC stamp on its root, whatever the caller built.
            metrics.Root.Attr("time-stamp", DateTime.Now.ToUniversalTime());
            ProcessorMetrics.CustomMetrics.Add(metrics);
        }

        /// <summary>
        ///    Wraps an exception's stack trace and related information 
        ///    into XML metrics and appends it to the process metrics.
        /// </summary>
        /// <param name="ex">Exception to read.</param>
        protected void AddCustomMetrics(Exception ex)
        {
            AddCustomMetrics(WrapException(ex));
        }

        /// <summary>
        ///    Wraps a message into XML metrics and appends it to the process metrics.
        /// </summary>
        /// <param name="message">Message to add.</param>
        protected void AddCustomMetrics(string message)
        {
            AddCustomMetrics(WrapMessage(message));
        }

        public XDoc GetMetrics()
        {
            return ProcessorMetrics.Serialize();
        }

        private void FinalizeMetrics(ProcessorExitStatus exitStatus)
        {
            // Local time here, while custom metric stamps are UTC.
            ProcessorMetrics.EndTime = DateTime.Now;
            ProcessorMetrics.ExitStatus = exitStatus;
        }

        /// <summary>
        ///    Returns XML metrics representing a given exception.
        /// </summary>
        /// <param name="ex">Exception to instrument.</param>
        /// <returns>
        ///    The XML metrics, in the form &lt;error&gt;&lt;stack-trace&gt;content&lt;/stack-trace&gt;&lt;/error&gt;
        /// </returns>
        private static XDoc WrapException(Exception ex)
        {
            return new XDoc("error")
                .Start("stack-trace").Value(ex.ToString()).End();
        }

        private static XDoc WrapMessage(string message)
        {
            return new XDoc("message")
                .Start("value").Value(message).End();
        }
    }
}
