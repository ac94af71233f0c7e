/*
 * Caches shader entries keyed by a shader description, with a membership test, a lookup, a store,
 * and a separate Flush call.
 */
namespace Daldarix.LorbeTra.Drawing.Shader.Interfaces {
    using Daldarix.LorbeTra.Drawing.Shader.Base;
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IShaderDiskCache {
        bool Contains(ShaderDescription description);

        ShaderDiskCacheEntry Lookup(ShaderDescription description);

        void Store(ShaderDescription description, ShaderDiskCacheEntry entry);

        void Flush();
    }
}
