/*
 * Log severity levels stored as uint, with the most severe first.
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    /// <summary>
    /// https://www.nvidia.com/docs/IO/56144/interfaceIlog_1_1ILog.html#a64d26ab50b1d0af84cf1722b345d3d23
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum NeurayLogSeverities : uint //IlogLevel
    {
        /// <summary>
        /// Lower numbers are more severe, so a test like level &lt;= Warning keeps Fatal, Error and
        /// Warning.
        /// </summary>
        Fatal = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Verbose = 4,
    };
}
