/*
 * Holds per-frame drawing state: the target a frame is drawn into, its viewport, the accumulation
 * and antialiasing settings, the drawing settings and the device it uses. The DrawInto methods
 * choose the target; each sets frameTarget and viewport and resets the control and image fields
 * that do not apply to that target. SetDeviceContext must run before Device or ImmediateContext is
 * read, because both go through the stored device context.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using DeviceContext = SharpDX.Direct3D11.DeviceContext;

using System.Windows;
using System.Windows.Interop;

using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
	public class BaseFrameContext
	{
		/// <summary>
		/// Stays None until one of the DrawInto methods runs.
		/// </summary>
		FrameTargets frameTarget = FrameTargets.None;
		AccumulationModes accumulationMode = AccumulationModes.None;
		float accumulationBlendValue = 0.2f;
		IDeviceAdapterContext deviceAdapterContext;
		IDeviceContext deviceContext;
		int frameTargetAntialiasingLevel;
		int accumulationFrame;
		IDrawControl drawControl;
		D3DImage d3dImage;
		/// <summary>
		/// A unit rectangle until a target is chosen, so Resolution reads as 1x1 before that.
		/// </summary>
		Rect viewport = new Rect( 0.0, 0.0, 1.0, 1.0 );
		DrawingSettings drawingSettings = new DrawingSettings();
		int frameCount = -1;
		bool exceptOnAnyDataLoads = false;
		bool finalDraw = true;
		IDrawTargetManager drawTargetManager;
		IDrawingStrategy drawingStrategy;
		

		public IDeviceContext DeviceContext
		{
			get { return this.deviceContext; }
		}

		public IDeviceAdapterContext DeviceAdapterContext
		{
			get { return this.deviceAdapterContext; }
		}

		public IDrawingStrategy DrawingStrategy
		{
			get { return this.drawingStrategy; }
			set { this.drawingStrategy = value; }
		}


		public SharpDX.Direct3D11.Device Device {
			get { return this.deviceContext.Device; }
		}

		public DeviceContext ImmediateContext {
			get { return this.deviceContext.ImmediateContext; }
		}

		
		public FrameTargets FrameTarget {
			get { return this.frameTarget; }
		}

		public int FrameTargetAntialiasingLevel {
			get { return this.frameTargetAntialiasingLevel; }
		}

		public AccumulationModes AccumulationMode {
			get { return accumulationMode; }
			set { accumulationMode = value; }
		}

		public float AccumulationBlendValue {
			get { return accumulationBlendValue; }
			set { accumulationBlendValue = value; }
		}

		public int AccumulationFrame
		{
			get { return accumulationFrame; }
			set { accumulationFrame = value; }
		}

		public IDrawTargetManager DrawTargetManager
		{
			get { return drawTargetManager; }
			set { drawTargetManager = value; }
		}

		public IDrawControl DrawControl {
			get { return this.drawControl; }
		}

		public D3DImage D3DImage {
			get { return this.d3dImage; }
		}

		public Rect Viewport {
			get { return this.viewport; }
		}

		/// <summary>
		/// Truncates the viewport size and ignores its origin; an offscreen rect at (10, 20) sized
		/// 640.0 by 480.0 gives (640, 480).
		/// </summary>
		public Int2 Resolution {
			get { return new Int2( ( int )this.viewport.Width, ( int )this.viewport.Height ); }
		}

		/// <summary>
		/// Without snapshot tiling this is the viewport size; with it, each side is divided by
		/// TilingShiftCrop and truncated, e.g. 800x600 with a crop of (0.5, 0.5) gives 1600x1200.
		/// </summary>
		public Size FullViewportSize {
			get {
				if( !drawingSettings.EnableSnapshotTiling )
					return new Size( viewport.Width, viewport.Height );

				return new Size( ( int )( viewport.Width / drawingSettings.TilingShiftCrop.X),
					( int )( viewport.Height / drawingSettings.TilingShiftCrop.Y ) );
			}
		}

		public virtual DrawingSettings DrawingSettings {
			get { return this.drawingSettings; }
			set { this.drawingSettings = value; }
		}

		public bool ExceptOnAnyDataLoads
		{
			get { return this.exceptOnAnyDataLoads; }
			set { this.exceptOnAnyDataLoads = value; }
		}

		public int FrameCount
		{
			get { return this.frameCount; }
			set { this.frameCount = value; }
		}

		public bool FinalDraw
		{
			get { return this.finalDraw; }
			set { this.finalDraw = value; }
		}

		/// <summary>
		/// Set only by the two DrawInto methods that take a format; the other targets leave the
		/// previous value in place.
		/// </summary>
		public SharpDX.DXGI.Format OffscreenSurfaceFormat {
			get;
			private set;
		}

		public void DrawIntoDrawControl( IViewport v )
		{
			this.DrawIntoDrawControl( v.DrawControl );
		}

		public void DrawIntoDrawControlWithoutDisplaying( IViewport v )
		{
			this.DrawIntoDrawControlWithoutDisplaying( v.DrawControl );
		}

		/// <summary>
		/// The viewport is copied from PixelBounds at call time, so a later resize of the control
		/// needs another call.
		/// </summary>
		public void DrawIntoDrawControl( IDrawControl dc )
		{
			this.drawControl = dc;
			this.d3dImage = null;
			this.viewport = this.drawControl.PixelBounds;
			this.frameTarget = FrameTargets.Control;
		}

		/// <summary>
		/// Same as DrawIntoDrawControl except the frame target is ControlWithoutPresent.
		/// </summary>
		public void DrawIntoDrawControlWithoutDisplaying( IDrawControl dc )
		{
			this.drawControl = dc;
			this.d3dImage = null;
			this.viewport = this.drawControl.PixelBounds;
			this.frameTarget = FrameTargets.ControlWithoutPresent;
		}

		/// <summary>
		/// The viewport origin is always (0, 0) here, while the offscreen targets keep the rect's
		/// position.
		/// </summary>
		public void DrawIntoD3DImage( D3DImage image, Int2 resolution )
		{
			this.drawControl = null;
			this.d3dImage = image;
			this.viewport = new Rect( 0.0, 0.0, resolution.x, resolution.y );
			this.frameTarget = FrameTargets.D3DImage;
		}

		public void DrawIntoOffscreenTarget( Int32Rect rect, Daldarix.Common.Interfaces.Draw.Format format )
		{
			this.drawControl = null;
			this.d3dImage = null;
			this.viewport = new Rect( rect.X, rect.Y, rect.Width, rect.Height );
			this.frameTarget = FrameTargets.OffscreenBuffer;
			this.OffscreenSurfaceFormat = format.ToSharpDX();
		}

		/// <summary>
		/// Leaves OffscreenSurfaceFormat and the antialiasing level as they were.
		/// </summary>
		public void DrawIntoOffscreenHDRTarget( Int32Rect rect )
		{
			this.drawControl = null;
			this.d3dImage = null;
			this.viewport = new Rect( rect.X, rect.Y, rect.Width, rect.Height );
			this.frameTarget = FrameTargets.OffscreenHDRBuffer;
		}

		/// <summary>
		/// A level of 4 selects OffscreenAntialiasedBuffer while 0 or less selects OffscreenBuffer,
		/// and the level is stored in both cases; d3dImage is left as it was.
		/// </summary>
		public void DrawIntoOffscreenAntialiasedTarget( Int32Rect rect, int antialiasLevel, Daldarix.Common.Interfaces.Draw.Format format )
		{
			this.drawControl = null;
			this.viewport = new Rect( rect.X, rect.Y, rect.Width, rect.Height );			
			this.frameTarget = antialiasLevel > 0 ? FrameTargets.OffscreenAntialiasedBuffer : FrameTargets.OffscreenBuffer;
			this.frameTargetAntialiasingLevel = antialiasLevel;
			this.OffscreenSurfaceFormat = format.ToSharpDX();
		}


		/// <summary>
		/// Device and ImmediateContext read through the deviceContext set here, so this call has to
		/// come first.
		/// </summary>
		public void SetDeviceContext( IDeviceAdapterContext dac, IDeviceContext deviceContext )
		{
			this.deviceAdapterContext = dac;
			this.deviceContext = deviceContext;
		}
	}
}
