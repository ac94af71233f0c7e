/*
 * Declares a holder for Direct3D 11 rasterizer, blend and depth-stencil settings, typed with the
 * SharpDX enums. Callers set the settings as properties and then send them to a device with
 * ApplyStateToDevice. SetRasterDirty and SetAllDirty mark settings to be sent again. The device
 * callbacks match the names of those on IDeviceContext, so the holder can follow device creation,
 * reset, loss and destruction.
 */
using NativeD3D11 = SharpDX.Direct3D11;

namespace Daldarix.Common.Interfaces.Framework
{
    /// <summary>
    ///  Interface for Managing States.
    /// </summary>
    public interface IDrawStateManager
    {
        #region IDrawStateManager Members

        void SetRasterDirty();

        #region Rasterization States

        NativeD3D11.FillMode FillMode { get; set; }

        NativeD3D11.CullMode CullMode { get; set; }

        #endregion  

        #region BlendState

        bool AlphaBlendEnable { get; set; }

        NativeD3D11.BlendOption SourceBlend { get; set; }

        NativeD3D11.BlendOption DestinationBlend { get; set; }

        NativeD3D11.BlendOperation BlendOperation { get; set; }

        NativeD3D11.BlendOption AlphaSourceBlend { get; set; }

        NativeD3D11.BlendOption AlphaDestinationBlend { get; set; }

        NativeD3D11.BlendOperation AlphaBlendOperation { get; set; }

        bool AlphaTestEnable { get; set; }

        float AlphaTestThreshold { get; set; }

        NativeD3D11.Comparison AlphaTestFunction { get; set; }

        int BlendFactorColor { get; set; }

        bool SeparateAlphaBlendEnable { get; set; }

        #endregion 

        #region Depth StencilState

        bool ZBufferEnable { get; set; }

        bool ZBufferWriteEnable { get; set; }

        NativeD3D11.Comparison ZBufferFunction { get; set; }

        #endregion 
           
        /// <summary>
        ///  RenderState for ColorWrite.
        /// </summary>
        /// <remarks>
        ///   Instead of using ColorWriteEnable. 
        /// </remarks>
        NativeD3D11.ColorWriteMaskFlags EnableColorWrite { get; set; }

        #region RasterState

        int DepthBias { get; set; }

        #endregion

        /// <summary>
        /// Takes the device context whose Device and ImmediateContext are the target for the held
        /// settings.
        /// </summary>
        void ApplyStateToDevice(IDeviceContext deviceContext);
        /// <summary>
        /// These callbacks have the same names as those on IDeviceContext, and the create and reset
        /// callbacks take the same parameter.
        /// </summary>
        void DeviceCreated(NativeD3D11.Device device);
        void DeviceDestroyed();
        void DeviceReset(NativeD3D11.Device device);
        void DeviceLost();
        void SetAllDirty();

        #endregion
    }
}
