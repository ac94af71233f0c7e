/*
 * Callback for reporting a float progress value together with a status message.
 */
namespace Daldarix.Exchange.Common.Delegates
{
    public delegate void ProgressReportDelegate(float currentProgress, string message);
}
