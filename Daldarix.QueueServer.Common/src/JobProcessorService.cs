/*
 * A MindTouch Dream service that hosts one JobProcessor and exposes it over HTTP. Start creates
 * the processor and routes its aborted, completed and failed events to SendJobBackToHost, which
 * posts the wrapped job to the queue endpoint's Update path. Each feature handler parses the
 * request body with QueueEngineDreamParser, acts on the processor (dispatch, cancel, dispose or a
 * status query) and replies. Every handler answers OK, with an empty message when the input fails
 * to parse or no processor exists, so the status code alone never signals rejection. Stop and
 * Dispose both release the processor, but only Stop unhooks the events and clears the field.
 */
using Daldarix.Cloud.Common;
using MindTouch.Dream;
using MindTouch.Tasking;
using MindTouch.Xml;
using System;
using System.Collections.Generic;


namespace Daldarix.QueueServer.Common
{
	[DreamService("Job Processor Service", "Copyright (c) 2012 Daldarix", SID = new[] { "sid://services.daldarix.com/2011/JobProcessorService" })]
	public class JobProcessorService : DreamService, IDisposable
	{
		public const string SERVICE_NAME = "JobProcessor";
		// Read once from application settings when the type initializes; FormatEndpoint appends it
		// to addresses.
		public readonly static int PORT = Daldarix.QueueServer.Common.Properties.Settings.Default.JobProcessorServicePort;

		// Created in Start and set to null in Stop; most handlers test it for null before use.
		private JobProcessor jobProcessor;

		#region Superclass Overrides
		/// <summary>
		/// DreamService start-up. 
		/// </summary>
		/// <param name="config"></param>
		/// <param name="result"></param>
		/// <returns></returns>
		protected override IEnumerator<IYield> Start(XDoc config, Result result)
		{
			// The base enumerator is kept and returned so the framework still drives base
			// start-up, while the processor setup below runs as soon as this method is called.
			var status = base.Start(config, result);
			jobProcessor = new JobProcessor();
			// All three terminal outcomes share one callback, so the queue hears the final state
			// of a job whether it finished, failed or was aborted.
			jobProcessor.OnJobAborted += SendJobBackToHost;
			jobProcessor.OnJobCompleted += SendJobBackToHost;
			jobProcessor.OnJobFailed += SendJobBackToHost;
			return status;
		}

		/// <summary>
		/// DreamService shut-down. 
		/// </summary>
		/// <param name="result"></param>
		/// <returns></returns>
		protected override IEnumerator<IYield> Stop(Result result)
		{
			// Any exception from unhooking or disposing is swallowed so that base.Stop still runs.
			try
			{
				if (jobProcessor != null)
				{
					// Handlers are removed before Dispose, so any of these events raised while the
					// processor shuts down no longer posts back to the queue.
					jobProcessor.OnJobAborted -= SendJobBackToHost;
					jobProcessor.OnJobCompleted -= SendJobBackToHost;
					jobProcessor.OnJobFailed -= SendJobBackToHost;
					jobProcessor.Dispose();
					jobProcessor = null;
				}
			}
			catch
			{
			}

			return base.Stop(result);
		}

		// A new Plug is built on each call from the QueueEndpoint setting, and the result of the
		// Post is not examined.
		private void SendJobBackToHost(JobInfo jobInfo)
		{
			XDoc job = QueueEngineDreamParser.WrapJobInfo(jobInfo);

			Plug plug = Plug.New(Properties.Settings.Default.QueueEndpoint);
			plug = plug.At("Update");
			plug.Post(job);
		}
		#endregion
		#region Dream Features

		/// <summary>
		/// Dispatches a job to a processor for task execution.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="request"></param>
		/// <param name="response"></param>
		/// <returns></returns>
		/// <example>
		/// POST JobProcessor/Process.xml <?xml version="1.0" encoding="utf-8" ?> <q:job xmlns:q="http://schemas.daldarix.com/cloud/2011/pq"> <job-id>{1E9395C0-8BBF-4588-A73B-003E141954D6}</job-id> <job-variant>task</job-variant> <job-tenant-id>{B37B6AAC-26D8-431f-BFA8-569387CDA996}</job-tenant-id> <job-queue>Default</job-queue> <job-priority>normal</job-priority> <job-status>new</job-status> <job-submitted>2011-03-10T23:10:16.427Z</job-submitted> <job-activated>2011-03-10T23:14:02.948Z</job-activated> <job-started>2011-03-10T23:14:26.145Z</job-started> <job-ended>2011-03-10T23:17:28.756Z</job-ended> <job-elapsed>182</job-elapsed> <job-checkpoints>0</job-checkpoints> <job-percent-completed>75</job-percent-completed> <job-runs-on host="" pid="" processId=""></job-runs-on> <job-aborted>false</job-aborted> <job-requeued>false</job-requeued> <job-submitted-by user-id=""/> <job-detail>none</job-detail> <job-message>none</job-message> <job-submitted-to> <group-name>Test Environment</group-name> <host-ipaddr></host-ipaddr> </job-submitted-to> <job-context> <pq2:task xmlns:pq2="http://schemas.daldarix.com/cloud/2011/pq2"> <pq2:task-definition> <helo xmlns="http://test:80/"/> </pq2:task-definition> <pq2:job-task-status>not-ready</pq2:job-task-status> <pq2:job-task-id>{366DB483-D70B-444F-B66E-F3845FF1A248}</pq2:job-task-id> </pq2:task> </job-context> </q:job>
		/// </example>
		[DreamFeature("POST:Process", "Send a job to be processed")]
		public IEnumerator<IYield> ProcessJob(DreamContext context, DreamMessage request, Result<DreamMessage> response)
		{
			// Make sure there is some stuff to process
			if (request.HasDocument && (jobProcessor != null))
			{
				JobInfo jobInfo;
				// Both the success flag and the out value are checked before the job is used.
				var parsed = QueueEngineDreamParser.UnwrapJobInfo(request.ToDocument(), out jobInfo);

				if (parsed && (jobInfo != null))
				{
					// The reply only confirms dispatch; the outcome reaches the queue later
					// through the processor's events.
					jobProcessor.DispatchJob(jobInfo);
					response.Return(DreamMessage.Ok());
					yield break;
				}
			}

			// Reached when the body is missing or unparseable or there is no processor; the caller
			// still gets OK.
			response.Return(DreamMessage.Ok());
			yield break;
		}

		/// <example>
		/// POST JobProcessor/KillJob <?xml version="1.0" encoding="utf-8" ?> <jobid>1E9395C0-8BBF-4588-A73B-003E141954D6</jobid>
		/// </example>
		[DreamFeature("POST:KillJob", "Kill the job that is being processing")]
		public IEnumerator<IYield> KillJob(DreamContext context, DreamMessage request, Result<DreamMessage> response)
		{
			if (request.HasDocument)
			{
				Guid jobId;
				var parsed = QueueEngineDreamParser.UnwrapJobId(request.ToDocument(), out jobId);

				// An empty Guid counts as no job and falls through to the plain OK reply.
				if (parsed && jobId != Guid.Empty)
				{
					jobProcessor.CancelJob(jobId);
					response.Return(DreamMessage.Ok());
					yield break;
				}
			}

			response.Return(DreamMessage.Ok());
			yield break;
		}

		// Replies with the wrapped processor Id, or with an empty OK body when no processor
		// exists.
		[DreamFeature("Get:ProcessorId", "Send a job to be processed")]
		public IEnumerator<IYield> GetProcessorId(DreamContext context, DreamMessage request, Result<DreamMessage> response)
		{
			if (jobProcessor != null)
			{
				response.Return(DreamMessage.Ok(QueueEngineDreamParser.WrapProcessorId(jobProcessor.Id)));
				yield break;
			}

			response.Return(DreamMessage.Ok());
			yield break;
		}

		[DreamFeature("POST:KillProcessor", "Kill the job processor")]
		public IEnumerator<IYield> KillProcessor(DreamContext context, DreamMessage request, Result<DreamMessage> response)
		{
			if (request.HasDocument)
			{
				Guid processorId;
				var parsed = QueueEngineDreamParser.UnwrapProcessorId(request.ToDocument(), out processorId);

				// The processor is disposed only when the requested id matches this host's
				// processor, so requests naming another processor are ignored; the field itself is
				// left set.
				if (parsed && (processorId != Guid.Empty) && (jobProcessor != null) && (jobProcessor.Id == processorId))
				{
					jobProcessor.Dispose();
					response.Return(DreamMessage.Ok());
					yield break;
				}
			}

			response.Return(DreamMessage.Ok());
			yield break;
		}

		/// <example>
		/// POST JobProcessor/JobStatus <?xml version="1.0" encoding="utf-8" ?> <jobid>1E9395C0-8BBF-4588-A73B-003E141954D6</jobid>
		/// </example>
		[DreamFeature("POST:JobStatus", "Get the status of the job")]
		public IEnumerator<IYield> GetJobStatus(DreamContext context, DreamMessage request, Result<DreamMessage> response)
		{
			if (request.HasDocument)
			{
				Guid jobId;
				var parsed = QueueEngineDreamParser.UnwrapJobId(request.ToDocument(), out jobId);

				if (parsed && (jobId != Guid.Empty) && jobProcessor != null)
				{
					// The job's status from the processor is wrapped into the XML reply.
					var statusContainer = jobProcessor.GetJobStatus(jobId);
					response.Return(DreamMessage.Ok(QueueEngineDreamParser.WrapStatus(statusContainer)));
					yield break;
				}
			}

			response.Return(DreamMessage.Ok());
			yield break;
		}

		/// <example>
		/// POST JobProcessor/JobProcessorStatus <?xml version="1.0" encoding="utf-8" ?> <processor-id>{115F7D5A-547C-4dc7-A7B6-E40AE9392940}</processor-id>
		/// </example>
		[DreamFeature("POST:JobProcessorStatus", "Get the status of the job processor")]
		public IEnumerator<IYield> GetJobProcessorStatus(DreamContext context, DreamMessage request, Result<DreamMessage> response)
		{
			// A body is required but never read, so any processor-id it carries is not compared
			// with this processor's Id.
			if (request.HasDocument && jobProcessor != null)
			{
				response.Return(DreamMessage.Ok(QueueEngineDreamParser.WrapJobProcessorStatus(jobProcessor.JobProcessorStatus)));
				yield break;
			}

			response.Return(DreamMessage.Ok());
			yield break;
		}

		/// <example>
		/// POST JobProcessor/ProcessorStatus <?xml version="1.0" encoding="utf-8" ?> <processor-id>{115F7D5A-547C-4dc7-A7B6-E40AE9392940}</processor-id>
		/// </example>
		[DreamFeature("POST:ProcessorStatus", "Get the status of the job processor")]
		public IEnumerator<IYield> GetProcessorStatus(DreamContext context, DreamMessage request, Result<DreamMessage> response)
		{
			if (request.HasDocument)
			{
				Guid jobId;
				// The body is parsed as a job id, and that id selects the status returned by
				// GetProcessorStatus.
				var parsed = QueueEngineDreamParser.UnwrapJobId(request.ToDocument(), out jobId);

				if (parsed && (jobId != Guid.Empty) && jobProcessor != null)
				{
					response.Return(DreamMessage.Ok(QueueEngineDreamParser.WrapProcessorStatus(jobProcessor.GetProcessorStatus(jobId))));
					yield break;
				}
			}

			response.Return(DreamMessage.Ok());
			yield break;
		}
		#endregion

		/// <summary>
		/// Formats the ip address into an end point
		/// </summary>
		/// <param name="ipAddress"></param>
		/// <returns></returns>
		public static string FormatEndpoint(string ipAddress)
		{
			if (!ipAddress.StartsWith("http"))
			{
				ipAddress = "http://" + ipAddress;
			}

			if (!ipAddress.Contains(":" + PORT.ToString()))
			{
				ipAddress = ipAddress + ":" + PORT.ToString();
			}

			if (!ipAddress.Contains(SERVICE_NAME))
			{
				// A slash is added only when missing, so "host:8081/" does not end up with a
				// doubled slash before the service name.
				if (!ipAddress.EndsWith("/"))
				{
					ipAddress += "/";
				}
				ipAddress = ipAddress + SERVICE_NAME;
			}

			return ipAddress;
		}

        #region IDisposable Support
        private bool _disposedValue = false;
    
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless after the first.
            if (!_disposedValue)
            {
                // The processor is released only on the explicit Dispose path, not when called
                // with false.
                if (disposing)
                {
                    jobProcessor?.Dispose();
                }
                _disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because the managed cleanup has already run.
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support
    }
}
