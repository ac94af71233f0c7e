using Daldarix.Common.Interfaces.Framework;
using System;
using System.Collections.Generic;
using Daldarix.LorbeTra.Drawing.Interfaces;


namespace Daldarix.LorbeTra.Drawing.MapStorage
{
    /// <summary>
    /// Keeps baked geometry maps and their source entries, each keyed by Guid. Device disposal,
    /// device loss and render-target VRAM cleaning free and drop the baked maps. Source entries are
    /// never removed by this class.
    /// </summary>
    public class GeometryBakingMapStorage
    {
        private readonly IDeviceAdapterContext deviceAdapterContext;
        private readonly IDeviceContext deviceContext;

        private Dictionary<Guid, GeometryBakingMapCacheEntry> bakedMaps = new Dictionary<Guid, GeometryBakingMapCacheEntry>();
        private Dictionary<Guid, GeometryBakingSourceCacheEntry> sourceMaps = new Dictionary<Guid, GeometryBakingSourceCacheEntry>();

        public GeometryBakingMapStorage(IDeviceAdapterContext deviceAdapterContext, IDeviceContext deviceContext)
        {
            this.deviceAdapterContext = deviceAdapterContext;
            this.deviceContext = deviceContext;

            // The device context now holds these handlers. This storage therefore stays reachable
            // for as long as that context does.
            deviceContext.DeviceDisposingEvent += deviceContext_DeviceDisposing;
            deviceContext.DeviceLostEvent += deviceContext_DeviceLost;
            deviceContext.CleaningVram += deviceContext_CleaningVram;
        }

        /// <summary>
        /// Returns null when no entry exists. It never creates one, so callers follow a null with
        /// CreateEntry.
        /// </summary>
        public GeometryBakingMapCacheEntry AcquireCacheEntry(Guid entryGuid)
        {
            // retrieve from cache if it exists
            if (bakedMaps.ContainsKey(entryGuid))
            {
                return bakedMaps[entryGuid];
            }
            return null;
        }

        public GeometryBakingSourceCacheEntry AcquireSourceEntry(Guid entryGuid)
        {
            // retrieve from cache if it exists
            if (sourceMaps.ContainsKey(entryGuid))
            {
                return sourceMaps[entryGuid];
            }

            return null;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException for a Guid already present. Call this only after
        /// AcquireCacheEntry returned null. A new entry starts valid, not invalidated.
        /// </summary>
        public GeometryBakingMapCacheEntry CreateEntry(Guid entryGuid)
        {
            var mapEntry = new GeometryBakingMapCacheEntry();
            mapEntry.Maps = new Pass.GeometryBakingMaps();
            mapEntry.Invalidated = false;
            mapEntry.MapID = entryGuid;

            bakedMaps.Add(entryGuid, mapEntry);

            return mapEntry;
        }

        /// <summary>
        /// Throws on a duplicate Guid just like CreateEntry. Pair it with a null result from
        /// AcquireSourceEntry.
        /// </summary>
        public GeometryBakingSourceCacheEntry CreateSourceEntry(Guid entryGuid)
        {
            var sourceEntry = new GeometryBakingSourceCacheEntry();

            sourceMaps.Add(entryGuid, sourceEntry);

            return sourceEntry;
        }

        /// <summary>
        /// An unknown Guid is ignored. The textures are kept, and the entry is only flagged for
        /// redraw.
        /// </summary>
        public void InvalidateMap(Guid guid)
        {
            if (bakedMaps.ContainsKey(guid))
            {
                bakedMaps[guid].Invalidated = true;
            }
        }

        public void InvalidateAll()
        {
            foreach (var bakedMap in this.bakedMaps)
            {
                bakedMap.Value.Invalidated = true;
            }
        }

        /// <summary>
        /// Disposes the GPU maps and removes the entry. The next AcquireCacheEntry returns null, so
        /// the entry must be created again. An unknown Guid is a no-op.
        /// </summary>
        public void FlushMap(Guid guid)
        {
            if (bakedMaps.ContainsKey(guid))
            {
                bakedMaps[guid].Maps.Dispose();
                bakedMaps.Remove(guid);
            }
        }

        /// <summary>
        /// Everything is disposed first and cleared afterwards. Removing entries inside the foreach
        /// would throw InvalidOperationException. Source entries are left untouched.
        /// </summary>
        public void FlushAll()
        {
            foreach (var bakedMap in this.bakedMaps)
            {
                bakedMap.Value.Maps.Dispose();
            }

            bakedMaps.Clear();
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
        /// Only render-target cleaning drops baked maps. Texture-only cleaning leaves them in
        /// place.
        /// </summary>
        private void deviceContext_CleaningVram(object sender, CleaningVramEventArgs eventArgs)
        {
            if (eventArgs.CleanRenderTargetData)
            {
                FlushAll();
            }
        }

        /// <summary>
        /// Get an entry by it's position in the hash't bucketlists (for debugging only)
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        internal Pass.GeometryBakingMaps GetEntryByIndex(int p)
        {
            // Position follows dictionary enumeration order. A negative or too large p never
            // reaches zero, so null is returned.
            foreach (var bakedMap in this.bakedMaps)
            {
                if (p == 0)
                {
                    return bakedMap.Value.Maps;
                }
                p--;
            }
            return null;
        }
    }

    public class PlanarReflectionMapEntry
    {
        /// <summary>
        /// Dictionary key for reflection map, guid from scene node that is being reflected
        /// </summary>
        public Guid SourceGuid { get; set; } = Guid.Empty;

        /// <summary>
        /// Pickable for source that is being reflected
        /// </summary>
        public IPickable SourcePickable { get; set; } = null;

        /// <summary>
        /// viewing camera guid, same as key for relfection map storage - breakdown of key of whom's point of view
        /// </summary>
        public Guid CameraGuid { get; set; } = Guid.Empty;

        /// <summary>
        /// Camera type for the instigating camera
        /// </summary>
        public Common.Base.Types.CameraTypes CameraType { get; set; }

        /// <summary>
        /// Scene that instigated this camera
        /// </summary>
        public Guid InstigatingCameraGuid { get; set; } = Guid.Empty;

        /// <summary>
        /// Key to show we need to rerender the map.
        /// </summary>
        public bool Invalidated { get; set; } = false;

        /// <summary>
        /// Rendertarget for reflection
        /// </summary>
        public Low.RenderTarget PlanarReflectionMap { get; set; } = null;

        /// <summary>
        /// World node that the render target is based on
        /// </summary>
        public Guid WorldGuid { get; set; } = Guid.Empty;

        /// <summary>
        /// viewport size the map was rendered with
        /// </summary>
        public Common.Base.Types.Int2 ViewportSize { get; set; } = new Common.Base.Types.Int2(-1, -1);

        /// <summary>
        /// camera that instigated this map
        /// </summary>
        public Common.Base.Types.Matrix34 CameraViewMatrix { get; set; } = Common.Base.Types.Matrix34.Identity;
        public float PerspectiveVFov { get; set; } = 1;
        public float AspectRatio { get; set; } = 1;
        public float OrthoHeight { get; set; } = 1;

        public Common.Base.Types.Float2 ShiftCenter { get; set; } = Common.Base.Types.Float2.Origin;
        public Common.Base.Types.Float2 ShiftCrop { get; set; } = new Common.Base.Types.Float2(1, 1);

        /// <summary>
        /// accumulation frame this map was drawn on, if it isn't the current frame then this map has to be re-rerendered
        /// if lit ( as the lights may have moved, etc. )
        /// </summary>
        public int AccumulationFrame { get; set; } = -1;

        /// <summary>
        /// Our backplane.  Having cached the map with it, we can detect changes from cached version (like floor being ray casted off)
        /// </summary>
        public Common.Base.GeometryMath.Plane Plane { get; set; } = new Common.Base.GeometryMath.Plane();
    }
}
