using Daldarix.Cloud.Common;
using System;


namespace Daldarix.QueueServer.Common.Interfaces
{
    /// <summary>
    /// This interface provides the base set of operations that the intelligence within the QSC
    /// will utilize to manage the allocation of the processors allocated to be invoked on a
    /// local installation of the QSC.
    /// </summary>
    internal interface IJobProcessorManager : IDisposable
    {
        /// <summary>
        /// Hands out a processor for the given workflow step; it should be returned through
        /// ReleaseJobProcessor.
        /// </summary>
        IJobProcessor GetJobProcessorBySpecialty(WorkFlowStep specialty);

        void ReleaseJobProcessor(IJobProcessor processor);
    }
}
