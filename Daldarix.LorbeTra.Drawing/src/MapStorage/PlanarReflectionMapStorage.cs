/*
 * Keeps one reflection render target per reflected source, viewing camera and requested viewport
 * size. AcquireEntry returns a match from a linear search or builds a new target. It halves the
 * target's size when the device's memory control asks for downsampled targets, and picks the best
 * renderable format. ContainsKey and GetEntryByIndex read the same list. Every map is disposed and
 * dropped on swap chain creation or destruction, device disposal or loss, and render-target VRAM
 * cleaning, while FlushNode drops one entry by source guid.
 */
using System;
using System.Collections.Generic;
using Daldarix.LorbeTra.Drawing.Events;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Low;
using Format = SharpDX.DXGI.Format;

namespace Daldarix.LorbeTra.Drawing.MapStorage
{
    public class PlanarReflectionMapStorage : IPlanarReflectionMapStorage
    {
        /// <summary>
        /// A list searched linearly, kept in insertion order.
        /// </summary>
        private readonly List<PlanarReflectionMapEntry> maps = new List<PlanarReflectionMapEntry>();
        private readonly IDrawHelpers drawHelpers;
        private IDeviceContext deviceContext;

        public PlanarReflectionMapStorage(IDrawTargetManager drawTargetManager, IDrawHelpers drawHelpers, IDeviceContext deviceContext)
        {
            this.drawHelpers = drawHelpers;
            this.deviceContext = deviceContext;
            
            // monitor this to clean up old maps
            drawTargetManager.SwapChainCreated += drawTargetManager_SwapChainCreated;
            drawTargetManager.SwapChainDestroyed += drawTargetManager_SwapChainDestroyed;

            deviceContext.DeviceDisposingEvent += deviceContext_DeviceDisposing;
            deviceContext.DeviceLostEvent += deviceContext_DeviceLost;
            deviceContext.CleaningVram += deviceContext_CleaningVram;
        }

        public PlanarReflectionMapEntry AcquireEntry(Guid sourceGuid, Guid cameraGuid, IPickable sourcePickable, Int2 viewportSize, IDeviceContext deviceContext)
        {
            foreach (var t in maps)
            {
                // All three values must match. The viewport compared is the requested size, not
                // the possibly halved size the target was built with.
                if (t.SourceGuid == sourceGuid && t.CameraGuid == cameraGuid && t.ViewportSize == viewportSize)
                {
                    return t;
                }
            }

            Int2 viewportSizeToUse = new Int2(viewportSize.x, viewportSize.y);
            // Halving uses integer division, so a 1921x1080 request yields a 960x540 target. The
            // entry still records 1921x1080, so later lookups with that size hit.
            if ((deviceContext.MemoryControl & Common.Interfaces.Framework.MemoryControlType.DownsampleRenderTargets) != 0)
            {
                viewportSizeToUse = new Int2(viewportSizeToUse.x / 2, viewportSizeToUse.y / 2);
            }

            var entry = new PlanarReflectionMapEntry
                        {
                            PlanarReflectionMap = new RenderTarget("Planar Reflection Map: Part(" + sourceGuid.ToString() + ")")
                        };
            entry.PlanarReflectionMap.InitializeRenderTarget(viewportSizeToUse, false, GetPlanarReflectorRenderTargetFormat(this.drawHelpers), deviceContext.GlobalDrawingSettings.AntialiasingLevel, deviceContext);
            entry.SourceGuid = sourceGuid;
            entry.SourcePickable = sourcePickable;
            entry.CameraGuid = cameraGuid;
            entry.ViewportSize = viewportSize;
            entry.InstigatingCameraGuid = Guid.Empty;
            entry.Plane.Normal = Common.Base.Types.Float3.Origin;
            entry.Plane.Distance = -100000000;
            
            maps.Add(entry);
            return entry;
        }

        /// <summary>
        /// Returns 16-bit float RGBA when CanRenderTo reports it renderable. Otherwise 8-bit RGBA
        /// is returned, whatever the second CanRenderTo call reports.
        /// </summary>
        private static Format GetPlanarReflectorRenderTargetFormat(IDrawHelpers drawHelpers)
        {
            // optimally 16-bit float
            if (drawHelpers.CanRenderTo(Format.R16G16B16A16_Float, false))
            {
                return Format.R16G16B16A16_Float;
            }

            // otherwise 8-bit unsigned normalized
            drawHelpers.CanRenderTo(Format.R8G8B8A8_UNorm, false);

            return Format.R8G8B8A8_UNorm;
        }

        /// <summary>
        /// Uses the same three-way match as AcquireEntry, but creates nothing.
        /// </summary>
        public bool ContainsKey(Guid sourceGuid, Guid cameraGuid, Int2 viewportSize)
        {
            foreach (PlanarReflectionMapEntry t in maps)
            {
                if (t.SourceGuid == sourceGuid && t.CameraGuid == cameraGuid && t.ViewportSize == viewportSize)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Index 0 is the oldest entry still held; a negative or too-large index returns null.
        /// </summary>
        public PlanarReflectionMapEntry GetEntryByIndex(int index)
        {
	        foreach (var map in maps)
	        {
	            if (index == 0)
	            {
	                return map;
	            }
	            index--;
	        }
	        return null;
        }

        public void FlushAll()
        {
            foreach (var map in maps)
            {
                // Entries without a target are skipped. The list is cleared afterwards, so no
                // disposed target stays reachable from it.
                if (map.PlanarReflectionMap != null)
                {
                    map.PlanarReflectionMap.Dispose();
                }
            }

            this.maps.Clear();
        }

        /// <summary>
        /// Only the first entry with this source guid is disposed and removed, so entries of the
        /// same source for other cameras or sizes stay. Returning right after Remove keeps the
        /// foreach from advancing over the changed list, which would throw.
        /// </summary>
        public void FlushNode(Guid guid)
        {
            foreach (var map in maps)
            {
                if (map.SourceGuid == guid)
                {
                    map.PlanarReflectionMap.Dispose();
                    map.PlanarReflectionMap = null;
                    maps.Remove(map);
                    return;
                }
            }
        }

        private void deviceContext_DeviceDisposing(object sender, EventArgs eventArgs)
        {
            FlushAll();
        }

        private void deviceContext_DeviceLost(object sender, EventArgs eventArgs)
        {
            FlushAll();
        }

        private void deviceContext_CleaningVram(object sender, CleaningVramEventArgs eventArgs)
        {
            if (eventArgs.CleanRenderTargetData)
            {
                FlushAll();
            }
        }

        /// <summary>
        /// Both swap chain events drop every map, so the next AcquireEntry rebuilds it.
        /// </summary>
        private void drawTargetManager_SwapChainCreated(object sender, SwapChainChangedArgs eventArgs)
        {
            FlushAll();
        }

        private void drawTargetManager_SwapChainDestroyed(object sender, SwapChainChangedArgs eventArgs)
        {
            FlushAll();
        }
    }
}
