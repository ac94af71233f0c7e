using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.General;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    /// <summary>
    /// deals with system/driver messages letting users know we're having problems with the thing
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDeviceManager
    {
        /// <summary>
        /// Initialize the device manager
        /// </summary>
        void Initialize();

        /// <summary>
        /// Shutdown the device manager
        /// </summary>
        void Shutdown();

        /// <summary>
        /// Obtains all drawing device contexts created by attached controls.
        /// </summary>
        IEnumerable<IDeviceAdapterContext> AllDeviceContexts { get; }

        /// <summary>
        /// Get the device context for the specified adapter index.
        /// </summary>
        IDeviceAdapterContext GetDeviceContextForTarget( IAdapterIndexProvider adapterIndexProvider );

        /// <summary>
        /// Ensures that the device represented by <paramref name="deviceContext"/> is available for drawing and if so executes <paramref name="invokation"/>
        /// </summary>
        bool EnsureDeviceIsAvailableAndInvoke( IDeviceContext deviceContext, VoidDelegate invokation );

        /// <summary>
        /// Flushes the accumulation buffers.
        /// </summary>
        void FlushAccumulationBuffers( IDrawControl drawControl, Daldarix.Common.Base.Types.Int2 viewportSize );

        /// <summary>
        /// Frees up resources (meshes, textures, rendertargets, swapchains)
        /// </summary>
        /// <param name="cleanmeshes"></param>
        /// <param name="cleantextures"></param>
        /// <param name="cleanrendertargets"></param>
        /// <param name="cleanswapchains"></param>
        void CleanVram( bool cleanmeshes, bool cleantextures, bool cleanrendertargets, bool cleanswapchains );

        /// <summary>
        /// Destroys all devices.
        /// </summary>
        void DestroyAllDevices();

        /// <summary>
        /// Occurs when [device created].
        /// </summary>
        event EventHandler<DeviceEventArgs> DeviceCreated;
    }
}
