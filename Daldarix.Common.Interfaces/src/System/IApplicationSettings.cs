/*
 * Application settings exposing only a read-only installation-testing flag.
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces.System
{
    [Obfuscation(Exclude = true)]
    public interface IApplicationSettings
    {
        bool EnableInstallationTesting { get; }
    }
}
