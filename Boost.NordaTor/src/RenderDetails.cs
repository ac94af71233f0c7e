using System;
using Boost.Common;

namespace Boost.NordaTor
{
    /// <summary>
    /// One entry of the render history: who asked for which file from which machine, when, and how
    /// the render stands.
    /// </summary>
    public class RenderDetails
    {
        public RenderDetails(string machineName, string fileName, string userName, DateTime submissionTime, RenderHistoryItemStatus status)
        {
            MachineName = machineName;
            FileName = fileName;
            UserName = userName;
            SubmissionTime = submissionTime;
            Status = status;
        }

        public string MachineName { get; }

        public string FileName { get; }

        public string UserName { get; }

        public DateTime SubmissionTime { get; }

        public RenderHistoryItemStatus Status { get; private set; }

        public void UpdateStatus(RenderHistoryItemStatus status)
        {
            Status = status;
        }
    }
}
