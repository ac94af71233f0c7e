/*
 * Provides two test processors that simulate slow work while recording loop metrics. Each Start
 * runs synchronously and checks a cancel flag that Kill sets after raising the aborted event.
 * Completion is reported only if no cancel was seen. One of the two throws at a random step, so
 * the run stops with an exception unless it is cancelled first.
 */
using System;
using System.Threading;
using Daldarix.Cloud.Common;
using MindTouch.Xml;

namespace Daldarix.QueueServer.Common
{
    public class LongRunningProcessor : BaseProcessor
    {
        private bool cancelRequested;
        public override ProcessorStatus GetStatus()
        {
            // Reports Pending on every status query.
            CurrentJob.ProcessorStatus.JobStatus = JobStatus.Pending;
            return CurrentJob.ProcessorStatus;
        }

        public override void Start(JobInfo jobInfo)
        {
            base.Start(jobInfo);

            AddCustomMetrics(new XDoc("LongRunningProcStatus").Start("JobStatus").Value("Running...").End());
            // Fifty outer steps of fifty 10 ms sleeps give a run of at least 25,000 ms, about 25
            // seconds.
            for (var i = 0; i < 50; i++)
            {
                AddCustomMetrics(new XDoc("starting-loop").Start("loop-number").Value(i).End());
                for (var j = 0; j < 50; j++)
                {
                    Thread.Sleep(10);
                    // The flag is checked after each 10 ms sleep, and the outer check repeats the
                    // break so both loops exit.
                    if (cancelRequested)
                        break;
                }
                if (cancelRequested)
                    break;
            }
            // When cancelled, no completion is raised, because Kill already raised the aborted
            // event.
            if (cancelRequested == false)
                InvokeProcessComplete();
        }

        public override void Kill()
        {
            // The aborted event is raised before the flag is set, so the loop may run one more
            // sleep after the event.
            InvokeProcessAborted();
            cancelRequested = true;
        }
    }

    public class MockErrorProneProcessor : BaseProcessor
    {
        private bool cancelRequested;
        public override ProcessorStatus GetStatus()
        {
            CurrentJob.ProcessorStatus.JobStatus = JobStatus.Pending;
            return CurrentJob.ProcessorStatus;
        }

        public override void Start(JobInfo jobInfo)
        {
            base.Start(jobInfo);

            AddCustomMetrics(new XDoc("LongRunningProcStatus").Start("JobStatus").Value("Running...").End());
            var rand = new Random();
            // Next(49) yields 0 to 48. For example, a value of 17 throws on the eighteenth step
            // after about 360 ms of sleeping.
            var randBlowUpIndex = rand.Next(49); // 50 iterations
            for (var i = 0; i < 50; i++)
            {
                AddCustomMetrics(new XDoc("starting-loop").Start("loop-number").Value(i).End());
                Thread.Sleep(20);
                if (i == randBlowUpIndex)
                {
                    // The exception is not caught in Start, so it leaves Start without a completed
                    // or failed event from this class.
                    throw new Exception("Ooops, my bad.");
                }
                if (cancelRequested)
                    break;
            }
            if (cancelRequested == false)
                InvokeProcessComplete();
        }

        public override void Kill()
        {
            InvokeProcessAborted();
            cancelRequested = true;
        }
    }
}
