/*
 * Declares the data a visualization render job exposes: who submitted it and when, its name,
 * identifier and server, its output and device settings, its attempt number and processor status,
 * and whether it is paused or running.
 */
#region Required Namespaces

using System;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.RenderOutputSettings;

#endregion

namespace Daldarix.Cloud.Common
{
    public interface IVizJobInfoDm
    {
        #region Properties (12)

        ushort CurrentJobAttemptNumber { get; set; }

        IVizProcessorStatusDm ProcessorStatus { get; set; }

        bool IsPausedForEditing { get; set; }

        Guid JobId { get; set; }

        string UserName { get; set; }

        string JobName { get; set; }

        IRenderOutputSettings RenderOutputSettings { get; set; }

        IRenderDeviceConfiguration DeviceConfiguration { get; set; }

        DateTime OriginalSubmissionDate { get; set; }

        /// <summary>
        /// Read-only, as is IsRunningJob, so implementers compute or hold it themselves rather than
        /// taking it from callers.
        /// </summary>
        string FinalOutputDir { get; }

        string ServerUrl { get; set; }

        bool IsRunningJob { get; }

        #endregion Properties
    }
}
