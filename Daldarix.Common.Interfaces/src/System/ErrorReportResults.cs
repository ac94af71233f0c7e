/*
 * Outcome of showing an error report, returned by ShowReport: continue or quit.
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces.System
{
    [Obfuscation(Exclude = true)]
    public enum ErrorReportResults
    {
        Continue,
        Quit,
    }
}
