/*
 * Serializable, immutable event data for import progress: a task name and a completion figure
 * stored exactly as passed, with no range check.
 */
using System;

namespace Daldarix.Common.Interfaces.Import
{
    [Serializable]
    public class ImportRequestProgressReportEventArgs : EventArgs
    {
        private readonly string taskName;
        private readonly float percentDone;

        public ImportRequestProgressReportEventArgs(string taskName, float percentDone)
        {
            this.taskName = taskName;
            this.percentDone = percentDone;
        }

        public string TaskName
        {
            get { return taskName; }
        }

        public float PercentDone
        {
            get { return percentDone; }
        }
    }
}
