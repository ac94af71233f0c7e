/*
 * Relays progress from the native import to one shared ProgressReportDelegate. SetDelegate stores
 * the delegate in a static field. ProgressCallback logs the fraction as a percentage and forwards
 * it. Both run under the same lock, so swapping the delegate never races a call.
 */
using System;
using Daldarix.Exchange.Common.Delegates;

namespace Daldarix.ImportExport.SpatialImporter
{
	/// <exclude />
    public partial class SpatialImporter
    {
	    private class ProgressReporter
	    {
		    private static ProgressReportDelegate _progDelegate;
		    private static object _accessLock = new object();

		    private ProgressReporter()
		    {
		    }

		    public static unsafe void ProgressCallback(double iProgress, bool* oAbort)
		    {
			    _log.Debug("Progress: " + iProgress*100.0 + "%");
			    lock (_accessLock)
			    {
					if (null != _progDelegate)
						_progDelegate.Invoke((float)iProgress, "Loading file...");
			    }
		    }

		    public static void SetDelegate(ProgressReportDelegate del)
		    {
			    lock(_accessLock)
			    {
				    _progDelegate = del;
					}
		    }
	    }
    }
}
