/*
 * Hosts an ICefBrowser inside a WPF control by starting it against the parent window's native
 * handle and keeping its rectangle matched to the control's layout. Assigning CefBrowser starts it
 * and sizes it once. Later visibility and render-size changes repeat the sizing. Each sizing takes
 * a top-left corner translated into ParentWindow coordinates and an extent from the control's own
 * size, both inset by AdditionalOffset and passed through TransformFromDeviceDPI when CanTransform
 * allows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Daldarix.Common.Interfaces.PelbeTecWrapper;
using Daldarix.Presentation.BasicControls.Helpers;

namespace Daldarix.Presentation.BasicControls
{
	public class Browser : Control
	{
		private Daldarix.Common.Interfaces.PelbeTecWrapper.ICefBrowser _cefBrowser;
		/// <summary>
		/// Explicit owner window; when null, ParentWindow falls back to the window that contains
		/// the control.
		/// </summary>
		private Window _parentWindow;

		public Browser()
		{
			IsVisibleChanged += Browser_IsVisibleChanged;
		}

		private void Browser_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// With no browser assigned there is nothing to resize; StartBrowser does the first
			// sizing once one is set.
			if (CefBrowser is null)
			{
				return;
			}

			if (IsVisible)
			{
				// Example: with AdditionalOffset (4, 2) and the control at (100, 50) in the
				// window, the corner is (104, 52); with ActualWidth 300 and ActualHeight 200 the
				// extent is (296, 198).
				var topLeftPosition = this.TranslatePoint(new Point(AdditionalOffset.Item1, AdditionalOffset.Item2), ParentWindow);
				var bottomRightPosition = new Point(ActualWidth - AdditionalOffset.Item1, ActualHeight - AdditionalOffset.Item2);
				if (this.CanTransform())
				{
					topLeftPosition = this.TransformFromDeviceDPI(topLeftPosition);
					bottomRightPosition = this.TransformFromDeviceDPI(bottomRightPosition);
				}
				CefBrowser.ResizeBrowser(topLeftPosition.X, topLeftPosition.Y, bottomRightPosition.X, bottomRightPosition.Y);
			}
			else
			{
				// Hiding does not stop the browser; it is shrunk to 1 by 1.
				CefBrowser.ResizeBrowser(1, 1);
			}
		}



		public ICefBrowser CefBrowser
		{
			get
			{
				return _cefBrowser;
			}

			set
			{
				// Reassigning the same instance does not restart it; assigning null stores null
				// and StartBrowser then returns at once.
				if (Equals(_cefBrowser, value))
				{
					return;
				}

				_cefBrowser = value;

				StartBrowser();
			}
		}

		public (double, double) AdditionalOffset { get; set; }

		static Browser()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(Browser), new FrameworkPropertyMetadata(typeof(Browser)));
		}

		public Window ParentWindow
		{
			get
			{
				return _parentWindow ?? Window.GetWindow(this);
			}

			set
			{
				_parentWindow = value;
			}
		}

		private nint WindowHandle
		{
			get
			{
				var window = ParentWindow;
				if (window is null)
				{
					// No window yet, so 0 is handed to Start as the handle.
					return 0;
				}

				var hwndSource = new WindowInteropHelper(window);

				// WindowInteropHelper reports a zero handle while the window's native handle has
				// not been created.
				return hwndSource.Handle;
			}
		}

		private void StartBrowser()
		{
			if (CefBrowser is null)
			{
				return;
			}

			// The handle is read at assignment time, so it reflects whichever window contains the
			// control at that moment.
			CefBrowser.Start(WindowHandle);

			// for some reason IsVisible is false here, guess want to attach the surface first
			if (!double.IsNaN(ActualWidth) && !double.IsNaN(ActualHeight))
			{
				var topLeftPosition = this.TranslatePoint(new Point(AdditionalOffset.Item1, AdditionalOffset.Item2), ParentWindow);
				var bottomRightPosition = new Point(ActualWidth - AdditionalOffset.Item1, ActualHeight - AdditionalOffset.Item2);
				if (this.CanTransform())
				{
					topLeftPosition = this.TransformFromDeviceDPI(topLeftPosition);
					bottomRightPosition = this.TransformFromDeviceDPI(bottomRightPosition);
				}
                if (bottomRightPosition.X == 0) { bottomRightPosition.X = 1; } // there seems to be a bug requiring this
                if (bottomRightPosition.Y == 0) { bottomRightPosition.Y = 1; } 
				CefBrowser.ResizeBrowser(topLeftPosition.X, topLeftPosition.Y, bottomRightPosition.X, bottomRightPosition.Y);
			}
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			if (CefBrowser is not null)
			{
				var topLeftPosition = this.TranslatePoint(new Point(AdditionalOffset.Item1, AdditionalOffset.Item2), ParentWindow);
				// Uses the incoming size from sizeInfo rather than ActualWidth, which describes
				// the size being replaced.
				var bottomRightPosition = new Point(sizeInfo.NewSize.Width - AdditionalOffset.Item1, sizeInfo.NewSize.Height - AdditionalOffset.Item2);
				if (this.CanTransform())
				{
					topLeftPosition = this.TransformFromDeviceDPI(topLeftPosition);
					bottomRightPosition = this.TransformFromDeviceDPI(bottomRightPosition);
				}
				if (bottomRightPosition.X == 0) { bottomRightPosition.X = 1; } // there seems to be a bug requiring this
				if (bottomRightPosition.Y == 0) { bottomRightPosition.Y = 1; } // there seems to be a bug requiring this
                CefBrowser.ResizeBrowser(topLeftPosition.X, topLeftPosition.Y, bottomRightPosition.X, bottomRightPosition.Y);
			}

			base.OnRenderSizeChanged(sizeInfo);
		}
	}
}
