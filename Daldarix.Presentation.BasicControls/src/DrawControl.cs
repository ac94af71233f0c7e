/*
 * A user control that draws a D3DImage aligned to whole device pixels and exposes the sizes,
 * positions, window handle and input events that IDrawControl consumers use. OnRender computes a
 * pixel-snapped offset through GetPixelOffset. That method maps the control's origin to the root,
 * converts it to device pixels, rounds it and maps it back. OnLayoutUpdated repeats the
 * computation after each layout pass and invalidates rendering when the offset has moved. Dpi
 * starts from the control's DPI at construction and is updated by OnDpiChanged; the pixel-size
 * properties derive from it. Dispose releases the HwndSource once and raises Disposed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.ObjectPanarchy.Panarchy;
using DragEventArgs = System.Windows.DragEventArgs;
using DragEventHandler = System.Windows.DragEventHandler;
using Size = System.Windows.Size;

namespace Daldarix.Presentation.BasicControls
{
    public class DrawControl : UserControl, IDrawControl, IDisposable, IAdapterIndexProvider, IContextProvider<IViewBaseContext>
    {
        private static readonly ILog log = LogManager.GetLogger();

        private readonly System.Windows.Interop.HwndSource hwnd;
        private bool _disposed;

        public event EventHandler Disposed;
        public event DependencyPropertyChangedEventHandler PaintBrushChanged;

        public static readonly DependencyProperty Direct3DImageBrushProperty =
            DependencyProperty.Register("Direct3DImageBrush", typeof(ImageBrush), typeof(DrawControl),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty RubberBandVisibilityProperty =
            DependencyProperty.Register("RubberBandVisibility", typeof(Visibility), typeof(DrawControl),
                new UIPropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty PaintBrushVisibilityProperty =
            DependencyProperty.Register("PaintBrushVisibility", typeof(Visibility), typeof(DrawControl),
                new UIPropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty PaintBrushRadiusProperty =
            DependencyProperty.Register("PaintBrushRadius", typeof(int), typeof(DrawControl),
                new UIPropertyMetadata(8, (d, e) => ((DrawControl)d).PaintBrushChanged?.Invoke(d, e)));

        public int AdapterIndex { get; set; }

        public IntPtr Handle => hwnd.Handle;

        /// <summary>
        /// Converts the layout size to device pixels and truncates. Example: ActualWidth 100.5 at a
        /// 1.25 scale is 125.625, which gives 125.
        /// </summary>
        public int PixelWidth => (int)(ActualWidth * Dpi.DpiScaleX);
        public int PixelHeight => (int)(ActualHeight * Dpi.DpiScaleY);
        public Int2 PixelResolution => new(PixelWidth, PixelHeight);

        public Rect PixelBounds => new(0, 0, PixelWidth, PixelHeight);

        private DpiScale Dpi { get; set; }

      

        private Point PixelOffset { get; set; }

        /// <summary>
        /// Maps a point in this control's coordinates to device pixels using the composition
        /// target's device transform. When the control is not connected to a presentation source,
        /// the point is returned unchanged.
        /// </summary>
        public Point GetPixelPosition(Point position)
        {
            var partResult =  PresentationSource.FromVisual(this)?.CompositionTarget?.TransformToDevice.Transform(position);
            return partResult ?? position;
        }

        public Point GetPixelPosition(MouseEventArgs args) => GetPixelPosition(args.GetPosition(this));

        public  Rect Bounds => new Rect(0, 0, this.ActualWidth, this.ActualHeight);

        #region Overrides of Visual

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            Dpi = newDpi;
            base.OnDpiChanged(oldDpi, newDpi);
        }
        #endregion

        /// <summary>
        /// Layout changes elsewhere in the window can shift this control without resizing it. The
        /// snapped offset is therefore recomputed after each layout pass, and a re-render is
        /// requested only when it differs from the offset last drawn with.
        /// </summary>
        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            var newOffset = GetPixelOffset();
            if (!AreClose(PixelOffset, newOffset))
                InvalidateVisual();
        }

        #region Overrides of UIElement

        protected override void OnRender(DrawingContext dc)
        {
            // The image is drawn at the snapped offset rather than at the origin so its pixels
            // line up with device pixels. The offset is stored for the comparison in
            // OnLayoutUpdated.
            PixelOffset = GetPixelOffset();
            dc.DrawImage(D3DImage, new Rect(PixelOffset, RenderSize));
        }

        #endregion

        /// <summary>
        /// Returns a small offset in this control's coordinates that places its origin on a whole
        /// device pixel; an unconnected control gets (0, 0).
        /// </summary>
        private Point GetPixelOffset()
        {
            var result = new Point();
            var source = PresentationSource.FromVisual(this);
            if (source?.CompositionTarget == null)
                return result;

            Visual root = source.RootVisual;

            // Translate origin of D3D image to screen.
            result = TransformToAncestor(root).Transform(result);
            // The root's own transform and offset are applied on the way to device space and
            // inverted on the way back, so the rounding happens in device pixels.
            result = ApplyVisualTransform(result, root, false);
            result = source.CompositionTarget.TransformToDevice.Transform(result);

            // WPF may rely on floating point calculations of limited precision.
            // For pixel-perfect output, round the tranlation to whole pixels.
            result.X = Math.Round(result.X);
            result.Y = Math.Round(result.Y);

            // Now that we have the translation in pixels, transform back
            // from screen space to the root's WPF coordinate space.
            result = source.CompositionTarget.TransformFromDevice.Transform(result);
            result = ApplyVisualTransform(result, root, true);
            result = root.TransformToDescendant(this).Transform(result);

            return result;
        }

        /// <summary>
        /// Applies the visual's transform, or its inverse, to the given point.
        /// </summary>
        private Point ApplyVisualTransform(Point point, Visual v, bool inverse)
        {
            bool success;
            return TryApplyVisualTransform(point, v, inverse, true, out success);
        }

        /// <summary>
        /// With throwOnError false, a non-invertible transform yields (0, 0) and success false;
        /// with it true, Matrix.Invert throws for such a matrix. ApplyVisualTransform always passes
        /// true.
        /// </summary>
        private Point TryApplyVisualTransform(Point point, Visual v, bool inverse, bool throwOnError, out bool success)
        {
            success = true;
            if (v != null)
            {
                Matrix visualTransform = GetVisualTransform(v);
                if (inverse)
                {
                    if (!throwOnError && !visualTransform.HasInverse)
                    {
                        success = false;
                        return new Point(0, 0);
                    }

                    visualTransform.Invert();
                }

                point = visualTransform.Transform(point);
            }

            return point;
        }

        /// <summary>
        /// Builds the visual's render transform followed by its offset translation; a null visual
        /// gives the identity matrix.
        /// </summary>
        private static Matrix GetVisualTransform(Visual v)
        {
            if (v == null)
                return Matrix.Identity;

            Matrix identity = Matrix.Identity;
            if (VisualTreeHelper.GetTransform(v) is { } transform)
            {
                Matrix matrix = transform.Value;
                identity = Matrix.Multiply(identity, matrix);
            }

            Vector offset = VisualTreeHelper.GetOffset(v);
            identity.Translate(offset.X, offset.Y);

            return identity;
        }

        /// <summary>
        /// Compares two points and determines if their values are close.
        /// </summary>
        private static bool AreClose(Point point1, Point point2) =>
            AreClose(point1.X, point2.X) && AreClose(point1.Y, point2.Y);

        /// <summary>
        /// Compares two doubles and determines if they are close
        /// </summary>
        private static bool AreClose(double value1, double value2) => (Math.Abs(value1 - value2) <= double.Epsilon);

        /// <summary>
        /// Created in the constructor and drawn by OnRender; no code in this class writes pixels
        /// into it.
        /// </summary>
        public D3DImage D3DImage { get; }

        public IViewBaseContext Context { get; set; }

        public ImageBrush Direct3DImageBrush
        {
            get { return (ImageBrush)GetValue(Direct3DImageBrushProperty); }
            set { SetValue(Direct3DImageBrushProperty, value); }
        }

        public Visibility RubberBandVisibility
        {
            get { return (Visibility)GetValue(RubberBandVisibilityProperty); }
            set { SetValue(RubberBandVisibilityProperty, value); }
        }

        public Visibility PaintBrushVisibility
        {
            get { return (Visibility)GetValue(PaintBrushVisibilityProperty); }
            set { SetValue(PaintBrushVisibilityProperty, value); }
        }

        public int PaintBrushRadius
        {
            get { return (int)GetValue(PaintBrushRadiusProperty); }
            set { SetValue(PaintBrushRadiusProperty, value); }
        }

        /// <summary>
        /// These explicit implementations forward IDrawControl subscriptions straight to the
        /// control's own routed events, so handlers added through the interface behave like
        /// handlers added directly.
        /// </summary>
        event SizeChangedEventHandler IDrawControl.SizeChanged
        {
            add => SizeChanged += value;
            remove => SizeChanged -= value;
        }

        event MouseButtonEventHandler IDrawControl.MouseDown
        {
            add => MouseDown += value;
            remove => MouseDown -= value;
        }

        event MouseButtonEventHandler IDrawControl.MouseUp
        {
            add => MouseUp += value;
            remove => MouseUp -= value;
        }

        event DragEventHandler IDrawControl.DragEnter
        {
            add => DragEnter += value;
            remove => DragEnter -= value;
        }

        event DragEventHandler IDrawControl.Drop
        {
            add => Drop += value;
            remove => Drop -= value;
        }

        Point IDrawControl.PointToScreen(Point point) => PointToScreen(point);

        Point IDrawControl.PointFromScreen(Point point) => PointFromScreen(point);

        bool IDrawControl.IsLoaded => IsLoaded;

        bool IDrawControl.IsVisible => IsVisible;

        public DrawControl()
        {
            D3DImage = new D3DImage();
            // An HwndSource with zero size and no parent supplies the native window handle exposed
            // through Handle.
            hwnd = new HwndSource(0, 0, 0, 0, 0, "test", IntPtr.Zero);

            Background = Brushes.Transparent;
            // Gives Dpi an initial value, so the pixel sizes have one before the first
            // OnDpiChanged.
            Dpi = VisualTreeHelper.GetDpi(this);
            LayoutUpdated += OnLayoutUpdated;
        }

    
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose returns here, so the HwndSource is disposed and Disposed is
            // raised at most once.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
              
                hwnd?.Dispose();
                 Disposed?.Invoke(this, EventArgs.Empty);
            }

            _disposed = true;
        }
    }
}
