/*
 * Runs once at construction to list every DXGI adapter, recording its IDs and memory sizes. For
 * each adapter with dedicated video memory it also asks Direct3D 9 whether the same ordinal
 * supports hardware rasterization. A failure while probing one adapter is ignored. A failure in
 * the enumeration itself is logged, and the adapters found so far are kept.
 */
using Daldarix.Common.Base.Diagnostics;
using SharpDX.Direct3D9;
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Graphics.Framework
{
    public class DirectXInfo : IDirectXInfo
    {
        public IEnumerable<IDxGpuInfo> GpuInfoList
        {
            get;
            private set;
        }

        /// <summary>
        /// Get-only, so only the constructor can set it. It is true when at least one probed
        /// adapter reports hardware rasterization.
        /// </summary>
        public bool HasGpuAcceleration
        {
            get;
        }

        private static readonly ILog Log = LogManager.GetLogger();

        public DirectXInfo()
        {
            var list = new List<IDxGpuInfo>();
            try
            {
                using (var factory = new SharpDX.DXGI.Factory1())
                {
                    var adapterCount = factory.GetAdapterCount1();

                    using (var d3D = new Direct3D())
                    {
                        // The same index serves both as the DXGI adapter index and as the Direct3D
                        // 9 adapter ordinal.
                        for (var i = 0; i < adapterCount; i++)
                        {
                            var description = factory.GetAdapter1(i).Description1;
                            var adapterInfo = new DxGpuInfo(description.DeviceId, description.Luid, description.VendorId, description.SubsystemId,
                                (long)description.DedicatedVideoMemory, (long)description.DedicatedSystemMemory, (long)description.SharedSystemMemory);
                            list.Add(adapterInfo);

                            // Adapters with zero dedicated video memory are still listed but never
                            // probed, so they cannot make HasGpuAcceleration true.
                            if ((long)description.DedicatedVideoMemory > 0L)
                            {
                                try
                                {
                                    // If the capability query throws, the exception is swallowed
                                    // and the loop moves on to the next adapter.
                                    Capabilities caps = d3D.GetDeviceCaps(i, DeviceType.Hardware);
                                    // Uses OR, so once any adapter reports the flag the result
                                    // stays true.
                                    HasGpuAcceleration |= caps.DeviceCaps.HasFlag(DeviceCaps.HWRasterization);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Error("Error trying to get Video Adapter info from DirectX: ", ex);
            }

            // Always assigned, even after an error, so GpuInfoList is never null; it may be empty
            // or partial.
            GpuInfoList = list;
        }
    }
}
