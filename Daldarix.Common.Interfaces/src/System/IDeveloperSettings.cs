using System.Reflection;

namespace Daldarix.Common.Interfaces.System
{
    /// <summary>
    /// Developer-only switches.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDeveloperSettings
    {
        bool IsDeveloper { get; set; }

        /// <summary>
        /// The file the neuray library logs to; none when empty.
        /// </summary>
        string NeurayLogFile { get; set; }
    }
}
