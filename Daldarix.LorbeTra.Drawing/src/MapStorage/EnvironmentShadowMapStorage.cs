/*
 * Keeps one ground shadow render target per GUID and ties its lifetime to the graphics device.
 * EnvironmentShadowMapEntry holds a target's placement and state flags, and creates a 256x256
 * render target on demand in a format the device can render to. EnvironmentShadowMapStorage maps
 * GUIDs to entries, sets their Invalidated and RecheckOrientation flags, and disposes and removes
 * them. Device disposal, device loss, or a VRAM clean that includes render target data flushes
 * every entry, so callers must expect AcquireCacheEntry to return null and create the entry again.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;

using SharpDX.DXGI;

namespace Daldarix.LorbeTra.Drawing.MapStorage
{
    public class EnvironmentShadowMapEntry
    {
        private readonly IDrawHelpers drawHelpers;
        private readonly IGlobalDrawingSettings globalDrawingSettings;
        private readonly IDeviceContext deviceContext;

        public Guid MapID { get; set; }

        public RenderTarget Map { get; set; }

        public Matrix34 Location { get; set; }

        public Float3 GroundCenter { get; set; }
        public Float2 GroundSize { get; set; }
        public float GroundAzimuth { get; set; }
        public int QualityLevel { get; set; }
        public bool Invalidated { get; set; }
        public bool FirstFrame { get; set; }

        public bool RecheckOrientation { get; set; }

        public int AccumulationFrame { get; set; }

        /// <summary>
        /// A fresh entry has no target yet and starts both invalidated and in its first frame.
        /// CreateEntry later overwrites the GUID assigned here.
        /// </summary>
        public EnvironmentShadowMapEntry(IDrawHelpers drawHelpers, IGlobalDrawingSettings globalDrawingSettings, IDeviceContext deviceContext)
        {
            this.drawHelpers = drawHelpers;
            this.deviceContext = deviceContext;
            this.globalDrawingSettings = globalDrawingSettings;

            MapID = Guid.NewGuid();
            Map = null;
            GroundCenter = Float3.Origin;
            GroundSize = new Float2(5.0f, 5.0f);
            QualityLevel = 1;
            Invalidated = true;
            FirstFrame = true;
            RecheckOrientation = false;
        }



        #region building
        /// <summary>
        /// Can be called repeatedly, because it only allocates while Map is null.
        /// </summary>
        public void BuildTarget()
        {
            if (Map != null)
                return;                 // everything created earlier

            Map = new RenderTarget("Ground Shadow Map (" + MapID.ToString() + ")");
            Map.InitializeRenderTarget(new Int2(256, 256), false, GetShadowMapFormat(), 0, deviceContext);
        }

        private Format GetShadowMapFormat()
        {
            // Tries 16-bit float first, then 32-bit float, and otherwise falls back to 8-bit
            // normalized without checking that format.
            if (drawHelpers.CanRenderTo(Format.R16G16B16A16_Float, false))
                return Format.R16G16B16A16_Float;
            else if (drawHelpers.CanRenderTo(Format.R32G32B32A32_Float, false))
                return Format.R32G32B32A32_Float;
            else
                return Format.R8G8B8A8_UNorm;
        }
        #endregion

        #region tear-down
        public void DisposeTextures()
        {
            if (Map != null)
            {
                Map.DisposeDirectXTexture();
                Map = null;
            }
        }

        /// <summary>
        /// Unlike DisposeTextures, this keeps the Map reference. A later BuildTarget therefore sees
        /// a non-null Map and returns without recreating the texture.
        /// </summary>
        public void DropTextures()
        {
            if (Map != null)
            {
                Map.DisposeDirectXTexture();

            }
        }
        #endregion

	} // class

    public class EnvironmentShadowMapStorage : IEnvironmentShadowMapStorage
    {
       
        /// <summary>
        /// Entry point to the device adapter context
        /// </summary>
        private readonly IDeviceAdapterContext deviceAdapterContext;

        /// <summary>
        /// Entrance point to the device context
        /// </summary>
        private readonly IDeviceContext deviceContext;

        #region Entry cache
        /// <summary>
        /// Keyed by entry GUID. CreateEntry inserts with Dictionary.Add, so creating the same GUID
        /// twice throws ArgumentException.
        /// </summary>
        private Dictionary<Guid, EnvironmentShadowMapEntry> environmentShadows =
          new Dictionary<Guid, EnvironmentShadowMapEntry>();
        #endregion

        #region construction
        public EnvironmentShadowMapStorage(IDeviceAdapterContext deviceAdapterContext, IDeviceContext deviceContext)
        {
            this.deviceAdapterContext = deviceAdapterContext;
            this.deviceContext = deviceContext;
            deviceContext.DeviceDisposingEvent += this.deviceContext_DeviceDisposing;
            deviceContext.DeviceLostEvent += this.deviceContext_DeviceLost;
            deviceContext.CleaningVram += this.deviceContext_CleaningVram;
        }
        #endregion

        public EnvironmentShadowMapEntry AcquireCacheEntry(Guid entryGuid)
        {
            if (environmentShadows.ContainsKey(entryGuid))
                return environmentShadows[entryGuid];
            else
                return null;
        }

        /// <summary>
        /// Call only after AcquireCacheEntry has returned null. The entry is resolved from the
        /// context and given the requested GUID as its MapID before it is stored.
        /// </summary>
        public EnvironmentShadowMapEntry CreateEntry(Guid entryGuid)
        {
            EnvironmentShadowMapEntry em = ((IContext)deviceAdapterContext).Get<EnvironmentShadowMapEntry>();
            em.MapID = entryGuid;
            environmentShadows.Add(entryGuid, em);
            return em;
        }

        /// <summary>
        /// Unknown GUIDs are ignored. Only the flag changes, and the texture is left in place.
        /// </summary>
        public void InvalidateMap(Guid guid)
        {
            if (environmentShadows.ContainsKey(guid))
                environmentShadows[guid].Invalidated = true;
        }

        /// <summary>
        /// Like InvalidateMap, this only sets a flag on an existing entry and ignores unknown
        /// GUIDs.
        /// </summary>
        public void RecheckMapOrientation(Guid guid)
        {
            if (environmentShadows.ContainsKey(guid))
                environmentShadows[guid].RecheckOrientation = true;
        }

        public void InvalidateAll()
        {
            foreach (var ms in environmentShadows)
                ms.Value.Invalidated = true;
        }

        public void FlushMap(Guid guid)
        {
            if (environmentShadows.ContainsKey(guid))
            {
                // The texture is disposed while the entry is still reachable, then the entry is
                // removed.
                environmentShadows[guid].DisposeTextures();
                environmentShadows.Remove(guid);
            }
        }

        public void FlushAll()
        {
            foreach (var ms in environmentShadows)
                ms.Value.DisposeTextures();

            // Clear runs after the loop because removing entries while enumerating the dictionary
            // would throw.
            environmentShadows.Clear();
        }


        private void deviceContext_DeviceDisposing(object sender, EventArgs eventArgs)
        {
            this.FlushAll();
        }

        private void deviceContext_DeviceLost(object sender, EventArgs eventArgs)
        {
            this.FlushAll();
        }

        private void deviceContext_CleaningVram(object sender, CleaningVramEventArgs eventArgs)
        {
            // Only a clean that includes render target data drops the maps; other VRAM cleans
            // leave every entry intact.
            if (eventArgs.CleanRenderTargetData)
            {
                this.FlushAll();
            }
        }

        /// <summary>
        /// Returns the entry at the given position of the cache, or null
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        internal EnvironmentShadowMapEntry GetEntryByIndex(int p)
        {
            // Counts p down while walking the dictionary's enumeration order. For example, p = 2
            // returns the third entry, and a negative p or one at or past the count returns null.
            foreach(var ms in environmentShadows)
            {
                if (p == 0)
                    return ms.Value;
                p--;
            }
            return null;
        }
    } // class
}
