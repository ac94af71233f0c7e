/*
 * Caches environment map entries built from basis nodes, with separate lookups for models and for
 * scenes and a lookup by index. Callers drop cached work by node Guid, by kind, by the age of
 * gloss maps, or all at once. LoadPrebuiltEnvironment returns a set built from a path.
 */
using System;
using Daldarix.LorbeTra.Drawing.MapStorage;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IEnvironmentMapStorage
    {
        ModelEnvironmentMapCacheEntry GetModelEnvironmentMapCache(ModelEnvironmentMapBasisNodes sourceNodes);
        SceneEnvironmentMapCacheEntry GetSceneEnvironmentMapCache(SceneEnvironmentMapBasisNodes sourceNodes);

        EnvironmentMapCacheEntry GetByIndex(int index);

        void InvalidateNode(Guid guid);
        void InvalidateAllModels();

        void InvalidateAllScenes();
        void FlushMap(Guid guid);
        void FlushAgedGlossMaps(int currentframecount, int agethreshold);
        void FlushAll();

        IEnvironmentMapSet LoadPrebuiltEnvironment(string p, IDeviceContext deviceContext, IProgressState progressState);
    }
}
