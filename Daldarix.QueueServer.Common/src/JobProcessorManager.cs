/*
 * Keeps a pool of job processors, each tied to one WorkFlowStep, and hands them out one at a time.
 * GetJobProcessorBySpecialty prefers a free processor of the requested step. Otherwise it creates
 * a new one while the count for that step is below its configured maximum, and either way the
 * processor moves to the busy set. ReleaseJobProcessor moves it back to the free set.
 * processorInstances owns every created processor, while freeProcessors and busyProcessors only
 * record each id's state; Dispose clears both sets before disposing every owned processor.
 */
using System;
using System.Linq;
using System.Reflection;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.QueueServer.Common.Interfaces;
using Daldarix.QueueServer.Common.Properties;

namespace Daldarix.QueueServer.Common {
    internal class JobProcessorManager : IJobProcessorManager, IDisposable {

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Passed to every LocalJobProcessor this manager creates.
        /// </summary>
        public string QueueHostEndpoint { get; set; }

        // stores all locally processed processor instances
        readonly ThreadSafeDictionary<Guid, IJobProcessor> processorInstances = new ThreadSafeDictionary<Guid, IJobProcessor>();
        /// <summary>
        /// busyProcessors and freeProcessors map a processor id to its specialty; SetProcessorState
        /// keeps each id in at most one of them.
        /// </summary>
        readonly ThreadSafeDictionary<Guid, WorkFlowStep> busyProcessors = new ThreadSafeDictionary<Guid, WorkFlowStep>();
        readonly ThreadSafeDictionary<Guid, WorkFlowStep> freeProcessors = new ThreadSafeDictionary<Guid, WorkFlowStep>();
        /// <summary>
        /// Serializes acquisition, so two callers cannot take the same free processor or both
        /// create past the limit.
        /// </summary>
        readonly object processorLock = new object();

        public JobProcessorManager(string queueHostEndpoint) {
            QueueHostEndpoint = queueHostEndpoint;
        }

        public IJobProcessor GetJobProcessorBySpecialty(WorkFlowStep specialty) {
            lock (processorLock) {
                IJobProcessor jobProcessor = null;

                // The query runs over a snapshot, so removing stale ids from freeProcessors inside
                // the loop does not disturb the enumeration.
                var possibleFreeProcessors = freeProcessors.Clone().Where(pro => pro.Value == specialty)
                    .Select(pro => pro.Key);

                if (possibleFreeProcessors.Count() > 0) {
                    foreach (var specificProcessor in possibleFreeProcessors) {
                        // A free id with no instance is dropped from the state sets and the next
                        // candidate is tried.
                        if (!processorInstances.TryGetValue(specificProcessor, out jobProcessor)) {
                            Logger.ErrorFormat("Failed to retrieve instance of free processor {0}.", specificProcessor);
                            // We have a record of a processor that doesn't actually exist.  Clean up our state
                            RemoveProcessorInstanceFromFreeBusy(
                                specificProcessor);
                        } else {
                            Logger.InfoFormat("Successfully retrieved free job processor for specialty {0}", specialty);
                            break;
                        }
                    }
                } else {

                    // Reached only when no free id exists at all; if free ids existed but all were
                    // stale, no new processor is made on this call. Example: with
                    // MaxRenderJobProcessors at 2 and two render processors busy, 2 < 2 fails and
                    // null is returned.
                    int processorsSpecialtyCount = GetProcessorCountBySpecialty(specialty);
                    var maxProcessorTypeCount = GetMaxProcessorCountBySpecialty(specialty);
                    if (processorsSpecialtyCount < maxProcessorTypeCount) {
                        // Lazy create of new processors up to capacity.
                        jobProcessor = CreateNewJobProcessor(specialty);
                    }
                }

                if (jobProcessor != null) {
                    // Marking it busy inside the lock takes it out of freeProcessors before
                    // another caller can see it.
                    SetProcessorState(jobProcessor, false);
                }

                return jobProcessor;
            }
        }

        /// <summary>
        /// Counts free and busy processors alike, since processorInstances holds both.
        /// </summary>
        private int GetProcessorCountBySpecialty(WorkFlowStep specialty) {
            return processorInstances.Clone().Count(pro => pro.Value.SpecialtyStep == specialty);
        }

        /// <summary>
        /// Steps without their own setting are unlimited through Int32.MaxValue.
        /// </summary>
        static int GetMaxProcessorCountBySpecialty(WorkFlowStep specialty) {
            switch (specialty) {
                case WorkFlowStep.CopyToJobFolder:
                    {
                        return Settings.Default.MaxCopyToJobFolderProcessors;
                    }
                case WorkFlowStep.RenderJob:
                    {
                        return Settings.Default.MaxRenderJobProcessors;
                    }
                case WorkFlowStep.Encoding:
                    {
                        return Settings.Default.MaxEncodingJobProcessors;
                    }
                case WorkFlowStep.JobOutput:
                    {
                        return Settings.Default.MaxOutputtingJobProcessors;
                    }
                case WorkFlowStep.ErrorProneStep:
                    {
                        return Settings.Default.MaxBillingJobProcessors;
                    }
                default:
                    {
                        return Int32.MaxValue;
                    }
            }
        }

        /// <summary>
        /// Creates a new JobProcessor of specified specialty on local instance.
        /// </summary>
        /// <param name="specialty"></param>
        private IJobProcessor CreateNewJobProcessor(WorkFlowStep specialty) {
            // The instance is registered before returning, so the next capacity check counts it. A
            // constructor exception is logged and yields null, which the caller returns unchanged.
            try {
                IJobProcessor localJobProcessor = null;
                if (specialty == WorkFlowStep.RenderJob) {
                    localJobProcessor = new LocalJobProcessor(specialty, QueueHostEndpoint);
                } else {
                    localJobProcessor = new LocalJobProcessor(specialty, QueueHostEndpoint);
                }

                processorInstances.Add(localJobProcessor.Id, localJobProcessor);
                Logger.InfoFormat("Created new job processor for specialty [{0}]", specialty);

                return localJobProcessor;
            } catch (Exception) {
                Logger.ErrorFormat("Failed to create a new job processor for specialty {0}", specialty);
            }

            return null;
        }

        public void ReleaseJobProcessor(IJobProcessor processor) {
            SetProcessorState(processor, true);
        }

        /// <summary>
        /// Clearing both sets first means the id ends up in exactly the one set chosen by free.
        /// </summary>
        private void SetProcessorState(IJobProcessor processor, bool free) {
            RemoveProcessorInstanceFromFreeBusy(processor.Id);

            if (free) {
                freeProcessors.Add(processor.Id, processor.SpecialtyStep);
            } else {
                busyProcessors.Add(processor.Id, processor.SpecialtyStep);
            }
        }

        private void RemoveProcessorInstanceFromFreeBusy(Guid processorId) {
            // Tell it to get out of *both* collections. (even if "in theory" it can't be in both at the same time)
            // extra safety: Don't bother checking if it's in the collection.  Just try removing it from first.
            if (freeProcessors != null) {
                if (freeProcessors.Remove(processorId)) {
                    Logger.InfoFormat("Removed processorId {0} from the freeProcessors collection", processorId);
                }
            }

            if (busyProcessors != null) {
                if (busyProcessors.Remove(processorId)) {
                    Logger.InfoFormat("Removed processorId {0} from the busyProcessors collection", processorId);
                }
            }
        }


        public void Dispose() {

            freeProcessors.Clear();
            busyProcessors.Clear();

            // The keys come from a clone, and popping removes each entry as it is disposed, so
            // this loop disposes each instance at most once.
            foreach (Guid key in processorInstances.Clone().Keys) {
                IJobProcessor processor;

                if (processorInstances.TryPopValue(key, out processor)) {
                    processor.Dispose();
                }
            }

            Logger.Info("JobProcessorManager disposed All JobProcessors");
        }
    }
}
