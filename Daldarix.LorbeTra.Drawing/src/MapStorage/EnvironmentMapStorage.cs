/*
 * Caches environment map sets so that each set is built once per combination of scene nodes and
 * reused afterwards. Model entries are keyed by model, scene, background and light set guids,
 * scene entries by scene, background and light set guids, and prebuilt sets by resource path. The
 * key classes compare by value, so a freshly built key finds an existing entry. Get methods create
 * an entry on a miss, the Invalidate methods only set flags for callers to act on, and the Flush
 * methods dispose GPU data. Device disposal, device loss and VRAM cleaning events route into the
 * flush methods.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Pass;

namespace Daldarix.LorbeTra.Drawing.MapStorage
{
    /// <summary>
    /// A new entry from the Get methods starts with both flags true. This storage later sets
    /// Invalidated but never reads or clears either flag, which leaves that to callers.
    /// </summary>
    public class EnvironmentMapCacheEntry
    {
        public IEnvironmentMapSet EnvironmentMaps { get; set; } = null;
        public bool ForceRenderAgain { get; set; }
        public bool Invalidated { get; set; }
    }

    public class ModelEnvironmentMapCacheEntry : EnvironmentMapCacheEntry
    {
        /// <summary>
        /// This is the same instance as the entry's dictionary key, which lets FlushMap match guids
        /// through the entry alone.
        /// </summary>
        public ModelEnvironmentMapBasisNodes SourceNodes { get; set; } = null;
        public Float3 modelCenter { get; set; }
    }

    public class SceneEnvironmentMapCacheEntry : EnvironmentMapCacheEntry
    {
        public SceneEnvironmentMapBasisNodes SourceNodes { get; set; } = null;
    }

    /// <summary>
    /// Two keys are equal when all four guids match, and equal keys get the same hash. The
    /// properties stay settable, so a key must not be changed after it is stored, or its entry can
    /// no longer be found.
    /// </summary>
    public class ModelEnvironmentMapBasisNodes
    {
        public Guid ModelGuid { get; set; } = Guid.Empty;
        public Guid BackgroundGuid { get; set; } = Guid.Empty;
        public Guid LightSetGuid { get; set; } = Guid.Empty;
        public Guid SceneGuid { get; set; } = Guid.Empty;

        public ModelEnvironmentMapBasisNodes()
        {
        }

        public ModelEnvironmentMapBasisNodes(Guid modelGuid, Guid sceneGuid, Guid backgroundGuid, Guid lightSetGuid)
        {
            this.ModelGuid = modelGuid;
            this.SceneGuid = sceneGuid;
        	this.BackgroundGuid = backgroundGuid;
            this.LightSetGuid = lightSetGuid;
        }

        public override bool Equals(object obj)
        {
            // The is test also rejects null, so Equals(null) returns false instead of throwing.
            if (!(obj is ModelEnvironmentMapBasisNodes))
            {
                return false;
            }
            var other = (ModelEnvironmentMapBasisNodes)obj;

            return (other.ModelGuid == this.ModelGuid)
	            && (other.SceneGuid == this.SceneGuid)
		        && (other.LightSetGuid == this.LightSetGuid)
                && (other.BackgroundGuid == this.BackgroundGuid);
        }

        public override int GetHashCode()
        {
            // Expands to M + 17*S + 289*L + 4913*B, with silent int wrap-around. If every guid
            // hashed to 1, the result would be 1+17+289+4913 = 5220. Swapping guids between roles
            // usually changes the result.
            return ModelGuid.GetHashCode() +
                (17 * (SceneGuid.GetHashCode() +
                (17 * (LightSetGuid.GetHashCode() +
                (17 * BackgroundGuid.GetHashCode())))));
        }
    }

    /// <summary>
    /// Uses the same value-equality scheme as the model key, without a model guid. Its constructor
    /// takes the background guid before the light set guid.
    /// </summary>
    public class SceneEnvironmentMapBasisNodes
    {
        public Guid SceneGuid { get; set; } = Guid.Empty;
        public Guid LightSetGuid { get; set; } = Guid.Empty;
        public Guid BackgroundGuid { get; set; } = Guid.Empty;

        public SceneEnvironmentMapBasisNodes()
        {
        }

        public SceneEnvironmentMapBasisNodes(Guid sceneGuid, Guid backgroundGuid, Guid lightSetGuid)
        {
            this.SceneGuid = sceneGuid;
            this.BackgroundGuid = backgroundGuid;
            this.LightSetGuid = lightSetGuid;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SceneEnvironmentMapBasisNodes))
            {
                return false;
            }
            var other = (SceneEnvironmentMapBasisNodes)obj;
            return (other.SceneGuid == this.SceneGuid)
                && (other.LightSetGuid == this.LightSetGuid)
                && (other.BackgroundGuid == this.BackgroundGuid);
        }

        public override int GetHashCode()
        {
            // Expands to S + 17*L + 289*B, so guids hashing to 1, 2 and 3 give 1 + 34 + 867 = 902.
            return SceneGuid.GetHashCode() +
                (17 * (LightSetGuid.GetHashCode() +
            	(17 * BackgroundGuid.GetHashCode())));
        }
    }

	public class EnvironmentMapStorage : IEnvironmentMapStorage
    {
        private readonly IDeviceAdapterContext deviceAdapterContext;
        private readonly IDeviceContext deviceContext;

        private readonly Dictionary<ModelEnvironmentMapBasisNodes, ModelEnvironmentMapCacheEntry> modelEnvironmentMaps =
            new Dictionary<ModelEnvironmentMapBasisNodes, ModelEnvironmentMapCacheEntry>();

        private readonly Dictionary<SceneEnvironmentMapBasisNodes, SceneEnvironmentMapCacheEntry> sceneEnvironmentMaps =
            new Dictionary<SceneEnvironmentMapBasisNodes, SceneEnvironmentMapCacheEntry>();

        /// <summary>
        /// Keyed by the exact envPath text with the default ordinal, case-sensitive comparer, so
        /// "Studio" and "studio" load separately.
        /// </summary>
        private readonly Dictionary<string, EnvironmentMapSet> prebuiltEnvironmentMaps =
            new Dictionary<string, EnvironmentMapSet>();

        public EnvironmentMapStorage(IDeviceAdapterContext deviceAdapterContext, IDeviceContext deviceContext)
        {
            this.deviceAdapterContext = deviceAdapterContext;
            this.deviceContext = deviceContext;

            // These subscriptions are what empty the caches on device loss or VRAM cleanup without
            // callers doing it.
            deviceContext.DeviceDisposingEvent += deviceContext_DeviceDisposing;
            deviceContext.DeviceLostEvent += deviceContext_DeviceLost;
            deviceContext.CleaningVram += deviceContext_CleaningVram;
        }

        public ModelEnvironmentMapCacheEntry GetModelEnvironmentMapCache(ModelEnvironmentMapBasisNodes sourceNodes)
        {
            ModelEnvironmentMapCacheEntry cacheEntry;
            // A hit is returned as stored, whatever its flags, so the caller must check
            // Invalidated itself.
            if (modelEnvironmentMaps.TryGetValue(sourceNodes, out cacheEntry))
            {
                return cacheEntry;
            }

            // On a miss, a new set comes from the adapter context and both flags start true. The
            // caller's key object itself becomes the dictionary key.
            cacheEntry = new ModelEnvironmentMapCacheEntry { EnvironmentMaps = deviceAdapterContext.Get<EnvironmentMapSet>(), ForceRenderAgain = true, Invalidated = true, SourceNodes = sourceNodes };
            
            modelEnvironmentMaps.Add(sourceNodes, cacheEntry);

            return cacheEntry;
        }

        public SceneEnvironmentMapCacheEntry GetSceneEnvironmentMapCache(SceneEnvironmentMapBasisNodes sourceNodes)
        {
            SceneEnvironmentMapCacheEntry cacheEntry;
            if (sceneEnvironmentMaps.TryGetValue(sourceNodes, out cacheEntry))
            {
                return cacheEntry;
            }

            // Mirrors the model path: a new set, both flags true, and the caller's key stored as
            // is.
            cacheEntry = new SceneEnvironmentMapCacheEntry { EnvironmentMaps = deviceAdapterContext.Get<EnvironmentMapSet>(), ForceRenderAgain = true, Invalidated = true, SourceNodes = sourceNodes };
            
            sceneEnvironmentMaps.Add(sourceNodes, cacheEntry);
            
            return cacheEntry;
        }


        /// <summary>
        /// A guid matches when it equals any component of a key, so one light set guid can mark
        /// many scene and model entries. Nothing is disposed. Passing Guid.Empty marks every key
        /// that left some component at its default.
        /// </summary>
        public void InvalidateNode(Guid mapguid)
        {
            foreach (var map in sceneEnvironmentMaps)
            {
                if (map.Key.BackgroundGuid == mapguid || map.Key.LightSetGuid == mapguid ||
                    map.Key.SceneGuid == mapguid)
                {
                    map.Value.Invalidated = true;
                }
            }
            foreach (var map in modelEnvironmentMaps)
            {
                if (map.Key.BackgroundGuid == mapguid || map.Key.LightSetGuid == mapguid ||
                    map.Key.ModelGuid == mapguid || map.Key.SceneGuid == mapguid)
                {
                    map.Value.Invalidated = true;
                }
            }
        }

        /// <summary>
        /// Marks every model entry while leaving scene entries and prebuilts alone; GPU data is
        /// kept.
        /// </summary>
        public void InvalidateAllModels()
        {
            foreach (var map in modelEnvironmentMaps)
            {
                map.Value.Invalidated = true;
            }
        }

        public void InvalidateAllScenes()
        {
            foreach (var map in sceneEnvironmentMaps)
            {
                map.Value.Invalidated = true;
            }
        }

        /// <summary>
        /// Disposes every scene and model set, then the prebuilts, and only then clears both
        /// dictionaries, since after Clear the sets could no longer be reached to dispose them.
        /// Later Get calls build fresh entries.
        /// </summary>
        public void FlushAll()
        {
            foreach (var map in sceneEnvironmentMaps.Values)
            {
                map.EnvironmentMaps.DisposeAll();
            }
            foreach (var map in modelEnvironmentMaps.Values)
            {
                map.EnvironmentMaps.DisposeAll();
            }

            FlushPrebuilts();

            sceneEnvironmentMaps.Clear();
            modelEnvironmentMaps.Clear();
        }

        private void FlushPrebuilts()
        {
            foreach (var map in prebuiltEnvironmentMaps.Values)
            {
                map.DisposeAll();
            }
            prebuiltEnvironmentMaps.Clear();
        }

        /// <summary>
        /// Get an entry by it's position in the hash't bucketlists (for debugging only)
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public EnvironmentMapCacheEntry GetByIndex(int index)
        {
            // Counts scene entries first, then model entries, in dictionary enumeration order.
            // With two scene entries, index 2 is the first model entry. A negative or too-large
            // index returns null.
            foreach (var map in sceneEnvironmentMaps.Values)
            {
                if (index == 0)
                {
                    return map;
                }
                index--;
            }
            foreach (var map in modelEnvironmentMaps.Values)
            {
                if (index == 0)
                {
                    return map;
                }
                index--;
            }
            return null;
        }

        /// <summary>
        /// Disposes the GPU data of each entry whose key contains the guid, but leaves the entry,
        /// its flags and its key in place.
        /// </summary>
        public void FlushMap(Guid guid)
        {
            foreach (var map in modelEnvironmentMaps.Values)
            {
                if (map.SourceNodes.BackgroundGuid == guid || map.SourceNodes.ModelGuid == guid ||
                    map.SourceNodes.LightSetGuid == guid || map.SourceNodes.SceneGuid == guid)
                {
                    map.EnvironmentMaps.DisposeAll();
                }
            }
            foreach (var map in sceneEnvironmentMaps.Values)
            {
                if (map.SourceNodes.BackgroundGuid == guid || map.SourceNodes.LightSetGuid == guid ||
                    map.SourceNodes.SceneGuid == guid)
                {
                    map.EnvironmentMaps.DisposeAll();
                }
            }
        }

        /// <summary>
        /// Hands the frame count and threshold to each non-null set; how age is judged is up to the
        /// set.
        /// </summary>
        public void FlushAgedGlossMaps(int currentframecount, int agethreshold)
        {
            foreach (var map in modelEnvironmentMaps.Values)
            {
                if (map.EnvironmentMaps != null)
                {
                    map.EnvironmentMaps.FlushAgedGlossMaps(currentframecount, agethreshold);
                }
            }
            foreach (var map in sceneEnvironmentMaps.Values)
            {
                if (map.EnvironmentMaps != null)
                {
                    map.EnvironmentMaps.FlushAgedGlossMaps(currentframecount, agethreshold);
                }
            }
        }

        /// <summary>
        /// Cached by the exact path string. The resource name is the prefix plus envPath, for
        /// example "Studio" gives "Daldarix.LorbeTra.Drawing.Resources.Environments.Studio".
        /// </summary>
        public IEnvironmentMapSet LoadPrebuiltEnvironment(string envPath, IDeviceContext deviceContext, IProgressState progressState)
        {
            // The set is added to the cache before CreateFromResources runs. If loading throws,
            // the partly built set stays cached under envPath and later calls return it.
            if (prebuiltEnvironmentMaps.ContainsKey(envPath))
            {
                return prebuiltEnvironmentMaps[envPath];
            }
            var output = deviceAdapterContext.Get<EnvironmentMapSet>();
            
            prebuiltEnvironmentMaps.Add(envPath, output);
            output.CreateFromResources(Assembly.GetExecutingAssembly(), "Daldarix.LorbeTra.Drawing.Resources.Environments." + envPath, deviceContext, progressState);
            
            return output;
        }

        private void deviceContext_DeviceDisposing(object sender, EventArgs eventArgs)
        {
            FlushAll();
        }

        private void deviceContext_DeviceLost(object sender, EventArgs eventArgs)
        {
            FlushAll();
        }

        /// <summary>
        /// Render-target cleaning flushes everything, prebuilts included, while texture cleaning
        /// flushes only prebuilts. With both flags set, the second flush runs over an already empty
        /// dictionary.
        /// </summary>
        private void deviceContext_CleaningVram(object sender, CleaningVramEventArgs eventArgs)
        {
            if (eventArgs.CleanRenderTargetData)
            {
                FlushAll();
            }
            if (eventArgs.CleanTextureData)
            {
                FlushPrebuilts();
            }
        }
    }
}
