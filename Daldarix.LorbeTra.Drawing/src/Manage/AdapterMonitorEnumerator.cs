/*
 * Offers DXGI adapter listing and a Win32 monitor query declaration around a stored device
 * manager. PrintAdapters walks the factory's adapters by index and writes each index to the
 * console, GetAdapterAreas hands back a new list with no rectangles added, and MonitorInfo with
 * NativeMethods declare the GetMonitorInfo call.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Daldarix.LorbeTra.Drawing.Interfaces;
using SharpDX.DXGI;
using Daldarix.LorbeTra.Drawing.Low;
using SharpDX;
using System;
using System.Threading;
using SDXGI = SharpDX.DXGI;
using Format = SharpDX.DXGI.Format;
using DXGIFactory = SharpDX.DXGI.Factory;
using SDX = SharpDX;
using Rectangle = System.Drawing.Rectangle;

namespace Daldarix.LorbeTra.Drawing.Manage
{
	public class AdapterMonitorEnumerator : IAdapterMonitorEnumerator
	{
        private readonly IDeviceManager deviceManager;

	    public AdapterMonitorEnumerator(IDeviceManager deviceManager)
	    {
	        this.deviceManager = deviceManager;
	    }

        private static void PrintAdapters(SharpDX.DXGI.Factory factory)
        {
            int adapterCount = factory.GetAdapterCount();
            for (int adapterIndex = 0; adapterIndex < adapterCount; ++adapterIndex)
            {
                // Each adapter is a COM object, and the using block releases it once its index has
                // been written.
                using (SharpDX.DXGI.Adapter adapter = factory.GetAdapter(adapterIndex))
                {
                    Console.WriteLine("Adapter Index: {0}", adapterIndex);
                }
            }
        }

        public IList<Rectangle> GetAdapterAreas()
        {
            var output = new List<Rectangle>();
            return output;
        }

        /// <summary>
        /// Fields follow the Win32 MONITORINFO order, and Size must hold the struct's byte size
        /// before the call.
        /// </summary>
        public struct MonitorInfo
        {
            public uint Size;
            public Rectangle Monitor;
            public Rectangle WorkArea;
            public uint Flags;
        }

        internal static class NativeMethods
        {
            [DllImport("User32.dll", EntryPoint = "GetMonitorInfo")]
            internal static extern uint GetMonitorInfo(IntPtr hMonitor, ref MonitorInfo info);
        }
    }
}
