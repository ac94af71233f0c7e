/*
 * Caches one shadow map set per light, keyed by the light's ID, so shadow maps can be reused
 * instead of re-rendered. AcquireCacheEntry returns the existing entry with its light data
 * refreshed, or builds a new one through the context. InvalidateMap and InvalidateAll only set
 * flags, while FlushMap and FlushAll dispose textures but keep every entry. Device disposal,
 * device loss and render-target VRAM cleaning all call FlushAll.
 */
using System;
using System.Collections.Generic;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Base.Types;

namespace Daldarix.LorbeTra.Drawing.MapStorage
{
    public class ShadowMapStorage : IShadowMapStorage
    {
        private readonly IContext context;
        private readonly IDeviceContext deviceContext;

        /// <summary>
        /// Entries are only ever added here, never removed; flushing empties their textures
        /// instead.
        /// </summary>
        private readonly Dictionary<Guid, LightNodeShadowMapCacheEntry> ShadowMapHash = new Dictionary<Guid, LightNodeShadowMapCacheEntry>();


        public ShadowMapStorage(IContext context, IDeviceContext deviceContext)
        {
            this.context = context;
            this.deviceContext = deviceContext;

            deviceContext.DeviceDisposingEvent += deviceContext_DeviceDisposingEvent;
            deviceContext.DeviceLostEvent += deviceContext_DeviceLostEvent;
            deviceContext.CleaningVram += deviceContext_CleaningVram;
        }

        /// <summary>
        /// Walks entries in dictionary enumeration order; a negative or too-large index returns
        /// null.
        /// </summary>
        public IShadowMapSet GetShadowMapByIndex(int index)
        {
            foreach (var light in ShadowMapHash.Values)
            {
                if (index == 0)
                {
                    return light.ShadowMapSet;
                }
                index--;
            }
            return null;
        }

        public LightNodeShadowMapCacheEntry AcquireCacheEntry(ILightData lightData)
        {
            if (ShadowMapHash.ContainsKey(lightData.LightID))
            {
                // On a hit, the caller's lightData replaces the stored one, so the entry tracks
                // the newest light object for that ID.
                ShadowMapHash[lightData.LightID].LightData = lightData;
                return ShadowMapHash[lightData.LightID];
            }

            // Built through the context; the entry's constructor then takes its shadow map set
            // from an IContext.
            var cacheEntry = context.Get<LightNodeShadowMapCacheEntry>();
            cacheEntry.LightData = lightData;
            
            ShadowMapHash.Add(cacheEntry.LightData.LightID, cacheEntry);
            return cacheEntry;
        }

        public void InvalidateMap(Guid map)
        {
            if (ShadowMapHash.ContainsKey(map))
            {
                // Unknown guids are ignored, so invalidating a light before its first acquire has
                // no effect.
                ShadowMapHash[map].Invalidated = true;
            }
        }

        public void InvalidateAll()
        {
            foreach (var light in ShadowMapHash.Values)
            {
                light.Invalidated = true;
            }
        }

        public void FlushMap(Guid map)
        {
            // An unknown guid does nothing. A known one keeps its entry, flags and light data, so
            // a later AcquireCacheEntry returns the same entry with emptied textures.
            if (ShadowMapHash.ContainsKey(map))
            {
                ShadowMapHash[map].ShadowMapSet.DisposeTextures();
            }
        }

        public void FlushAll()
        {
            // Works like FlushMap for every light; entries and Invalidated flags are left
            // unchanged.
            foreach (var light in ShadowMapHash.Values)
            {
                light.ShadowMapSet.DisposeTextures();
            }
        }

        private void deviceContext_CleaningVram(object sender, CleaningVramEventArgs e)
        {
            if (e.CleanRenderTargetData)
            {
                FlushAll();
            }
        }

        private void deviceContext_DeviceLostEvent(object sender, EventArgs e)
        {
            FlushAll();
        }

        private void deviceContext_DeviceDisposingEvent(object sender, EventArgs e)
        {
            FlushAll();
        }
    }

    /// <summary>
    /// correlates a Light SceneNode to its shadow map so
    /// we don't have to keep re-rendering it
    /// </summary>
    public class LightNodeShadowMapCacheEntry
    {
        public LightNodeShadowMapCacheEntry(IContext context)
        {
            // Property initializers run before this body, so the null default of ShadowMapSet is
            // replaced here.
            ShadowMapSet = context.Get<IShadowMapSet>();
        }

        public int AccumFrame { get; set; } = -1;

        public ILightData LightData { get; set; } = null;

        /// <summary>
        /// the eye location this shadowmap was rendered from (last time) . if its
        /// 0,0,0, then that means we've never been rendered
        /// </summary>
        public Float3 LightEyePoint { get; set; } = Float3.Origin;

        public float MotionBlurTimeSample { get; set; }

        /// <summary>
        /// the node of the geometry when this was generated
        /// </summary>
        public Guid ModelSetNode { get; set; } = Guid.Empty;

        public IShadowMapSet ShadowMapSet { get; set; } = null;

        public bool Invalidated { get; set; } = false;

        /// <summary>
        /// the node of the scene when this was generated
        /// </summary>
        public Guid SceneNode { get; set; } = Guid.Empty;

        /// <summary>
        /// the X,Y location this light sampled last from last time
        /// </summary>
        public Float2 LightSamplePoint { get; set; } = Float2.Origin;
    }
}
