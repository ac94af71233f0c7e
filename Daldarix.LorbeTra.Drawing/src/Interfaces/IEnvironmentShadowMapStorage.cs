/*
 * Hands out environment shadow map entries by Guid and lets callers invalidate or flush one Guid
 * or every entry.
 */
using System;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.MapStorage;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IEnvironmentShadowMapStorage
    {
        EnvironmentShadowMapEntry AcquireCacheEntry(Guid entryGuid);
        void InvalidateMap(Guid guid);
        void InvalidateAll();
        void FlushMap(Guid guid);
        void FlushAll();
    }
}
