using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.AppFramework.Environment
{
    /// <summary>
    /// Developer switches for this run; they are not stored.
    /// </summary>
    public class DeveloperSettings : IDeveloperSettings
    {
        public bool IsDeveloper { get; set; }

        public string NeurayLogFile { get; set; }
    }
}
