using System.Diagnostics;

namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// One clock for the whole application; the difference of two GetTime values is the time
    /// between them in seconds.
    /// </summary>
    public static class FrameworkTimer
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static double GetTime()
        {
            return Clock.Elapsed.TotalSeconds;
        }
    }
}
