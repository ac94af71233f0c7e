/*
 * Event data that wraps the ErrorReport built for an error. ErrorReporting passes it to
 * ErrorGenerated subscribers before the report is shown.
 */
using System;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Interfaces.System
{
    public class ErrorReportEventArgs : EventArgs
    {
        public ErrorReportEventArgs(ErrorReport errorReport)
        {
            ErrorReport = errorReport;
        }

        public ErrorReport ErrorReport { get; }
    }
}
