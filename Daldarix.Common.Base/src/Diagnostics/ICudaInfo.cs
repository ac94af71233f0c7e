using System.Reflection;

namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// What the CUDA runtime reports about the machine.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ICudaInfo
    {
        bool IsValid { get; }

        int DeviceCount { get; }

        /// <summary>
        /// major * 1000 + minor * 10, so 12020 is 12.2.
        /// </summary>
        int DriverVersion { get; }
    }
}
