/*
 * Shows error reports, returning continue or quit, and raises ErrorGenerated with
 * ErrorReportEventArgs.
 */
using System;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Interfaces.System
{
    [Obfuscation(Exclude = true)]
    public interface IErrorReporting
    {
        ErrorReportResults ShowReport(ErrorReport errorReport);

        event EventHandler<ErrorReportEventArgs> ErrorGenerated;
    }
}
