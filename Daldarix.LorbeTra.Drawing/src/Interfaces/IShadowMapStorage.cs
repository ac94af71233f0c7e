/*
 * Caches shadow map sets for lights. AcquireCacheEntry takes the whole ILightData, sets can be
 * read by index, and maps are invalidated or flushed per Guid or all at once.
 */
using System;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.MapStorage;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IShadowMapStorage
    {
        IShadowMapSet GetShadowMapByIndex(int index);

        LightNodeShadowMapCacheEntry AcquireCacheEntry(ILightData lightData);

        void InvalidateMap(Guid guid);

        void InvalidateAll();

        void FlushMap(Guid guid);

        void FlushAll();
    }
}
