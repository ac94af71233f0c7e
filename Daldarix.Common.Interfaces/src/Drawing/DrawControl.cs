/*
 * Describes a drawing surface hosted in WPF that exposes pixel-based sizes next to regular bounds
 * and converts points to pixel positions. It raises WPF size, mouse and drag events and presents
 * its content through a D3DImage.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Interfaces.Drawing
{
    /// <summary>
    /// A single read-only adapter index, kept separate so code that needs only this value can
    /// depend on this narrow interface.
    /// </summary>
    public interface IAdapterIndexProvider
    {
        int AdapterIndex { get; }
    }

    public interface IDrawControl : IDisposable,
        IAdapterIndexProvider, 
        IInputElement, 
        IContextProvider<IViewBaseContext>         
    {
        event SizeChangedEventHandler SizeChanged;

        event EventHandler Disposed;

        event MouseButtonEventHandler MouseDown;

        event MouseButtonEventHandler MouseUp;

        event DragEventHandler DragEnter;

        event DragEventHandler Drop;

        #region Display

        int PixelWidth { get; }
        int PixelHeight { get; }
        Int2 PixelResolution { get; }
        Rect PixelBounds { get; }

        /// <summary>
        /// The two overloads map a point, or the position carried by mouse event args, to a pixel
        /// position.
        /// </summary>
        Point GetPixelPosition(Point position);
        Point GetPixelPosition(MouseEventArgs args);

        Rect Bounds { get; }

        IntPtr Handle { get; }

        #endregion

        #region Other                

        Point PointToScreen(Point point);

        Point PointFromScreen(Point point);

        bool IsLoaded { get; }

        bool IsVisible { get; }

        #endregion

        Visibility RubberBandVisibility { get; set; }
        Visibility PaintBrushVisibility { get; set; }

        int PaintBrushRadius { get; set; }

        /// <summary>
        /// A WPF D3DImage lets Direct3D surface content appear inside WPF visuals.
        /// </summary>
        D3DImage D3DImage { get; }
    }    
}
