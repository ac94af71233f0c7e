/*
 * Shows an error report and returns continue or quit; MainWindow is write-only and typed as
 * object.
 */
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Interfaces.System
{
    [Obfuscation(Exclude = true)]
    public interface IErrorReporter
    {
        ErrorReportResults ShowReport(ErrorReport errorReport);

        object MainWindow
        {
            set;
        }
    }
}
