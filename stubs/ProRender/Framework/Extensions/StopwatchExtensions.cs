// Stand-in for the ProRender framework's extension methods (LANLETRA.ProRender.Framework.Extensions): elapsed time in seconds.
using System;
using System.Diagnostics;

namespace LANLETRA.ProRender.Framework.Extensions
{
    public static class StopwatchExtensions
    {
        public static double GetElapsedSeconds(this Stopwatch stopwatch, int digits) => Math.Round(stopwatch.Elapsed.TotalSeconds, digits);
    }
}
