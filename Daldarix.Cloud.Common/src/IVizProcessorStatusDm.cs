/*
 * Declares the progress snapshot of a job's processor: percent progress, job status, elapsed and
 * remaining time, frame counts, current resolution, and a flag for when the status is unknown.
 */
#region Required Namespaces

using System;
using Daldarix.Common.Base.Types;

#endregion

namespace Daldarix.Cloud.Common
{
    public interface IVizProcessorStatusDm
    {
        #region Properties (8)

        int Progress { get; set; }

        JobStatus JobStatus { get; set; }
        
        TimeSpan ElapsedTime { get; set; }

        TimeSpan TimeRemaining { get; set; }

        int FramesRendered { get; set; }

        int AnimationFramesCompleted { get; set; }

        bool UnknownStatus { get; set; }

        Int2 CurrentResolution { get; set; }

        #endregion Properties
    }
}
