/*
 * Lifecycle contract: check IsInitialized, call Initialize, and call Shutdown, which can
 * optionally destroy updaters.
 */
using System.Reflection;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    [Obfuscation(Exclude = true)]
    public interface INeurayDocumentManager
    {
        bool IsInitialized { get; }
        void Initialize();
        void Shutdown(bool destroyUpdaters = false);
    }
}
