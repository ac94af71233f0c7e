using System;
using System.Diagnostics;

namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// Funtionality to gather information for diagnostics.
    /// </summary>
    public class DiagnosticInfo
    {
        /// <summary>
        /// Returns the simple name of the current method.
        /// </summary>
        /// <returns>
        /// The simple name of the current method.
        /// </returns>
        public static String MethodName()
        {
            // Frame 1 is the caller; inlining in optimized builds can make it report a different
            // method.
            return new StackFrame(1).GetMethod().Name;
        }

    }
}
