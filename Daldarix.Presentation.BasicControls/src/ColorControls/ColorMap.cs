/*
 * Serves as the base for color-selection surfaces that share Color and HSV properties with
 * ColorPicker through AddOwner. A press clamps the pointer to the control, lets the subclass turn
 * that point into HSV values, repositions the marker and captures the mouse. Moves with the left
 * button held repeat this while dragging, and release ends it. Any change to Color, an HSV value
 * or the size calls UpdateMarkerPosition so the marker follows the value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Daldarix.LocalizationResources.GlobalExceptionResources;

namespace Daldarix.Presentation.BasicControls.ColorControls
{
	public abstract class ColorMap : Control
	{
		/// <summary>
		/// Shares ColorPicker's property through AddOwner, with a white default and two-way binding
		/// by default; a change only moves and redraws the marker.
		/// </summary>
		public static readonly DependencyProperty ColorProperty = ColorPicker.ColorProperty.AddOwner(typeof(ColorMap),
			new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged));

		public static readonly DependencyProperty HueHsvProperty = ColorPicker.HueHsvProperty.AddOwner(typeof(ColorMap),
			new FrameworkPropertyMetadata((double)0, OnHsvChanged));

		public static readonly DependencyProperty SaturationHsvProperty = ColorPicker.SaturationHsvProperty.AddOwner(typeof(ColorMap),
			new FrameworkPropertyMetadata((double)0, OnHsvChanged));

		public static readonly DependencyProperty ValueHsvProperty = ColorPicker.ValueHsvProperty.AddOwner(typeof(ColorMap),
			new FrameworkPropertyMetadata((double)0, OnHsvChanged));

		public static readonly DependencyProperty MaxHueColorProperty = ColorPicker.MaxHueColorProperty.AddOwner(typeof(ColorMap),
			new FrameworkPropertyMetadata(Colors.Black));

		private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var map = (ColorMap)d;
			map.UpdateMarkerPosition();
			map.InvalidateVisual();
		}

		private static void OnHsvChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var map = (ColorMap)d;
			map.UpdateMarkerPosition();
			map.InvalidateVisual();
		}

		static ColorMap()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorMap), new FrameworkPropertyMetadata(typeof(ColorMap)));
		}

		public Color Color
		{
			get { return (Color)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}

		public double HueHsv
		{
			get { return (double)GetValue(HueHsvProperty); }
			set { SetValue(HueHsvProperty, value); }
		}

		public double SaturationHsv
		{
			get { return (double)GetValue(SaturationHsvProperty); }
			set { SetValue(SaturationHsvProperty, value); }
		}

		public double ValueHsv
		{
			get { return (double)GetValue(ValueHsvProperty); }
			set { SetValue(ValueHsvProperty, value); }
		}

		public Color MaxHueColor
		{
			get { return (Color)GetValue(MaxHueColorProperty); }
			set { SetValue(MaxHueColorProperty, value); }
		}

		/// <summary>
		/// Offset applied to Marker when a subclass renders; subclasses set X or Y in
		/// UpdateMarkerPosition.
		/// </summary>
		protected TranslateTransform MarkerTransform { get; set; } = new TranslateTransform();

		protected Drawing Marker { get; set; }

		protected bool IsDragging { get; set; }

		protected ColorMap()
		{
			// Default marker is an outlined 8 by 8 square; subclasses may replace it.
			Marker = new GeometryDrawing(
				Brushes.Transparent,
				new Pen(Brushes.White, 1.5),
				new RectangleGeometry(new Rect(0, 0, 8, 8)));

			// MouseMove is attached as an event handler rather than an override, and it calls
			// base.OnMouseMove itself.
			MouseMove += OnMouseMove;
			// Marker offsets scale with size, so a resize recomputes them.
			SizeChanged += (a, b) => UpdateMarkerPosition();

		}


		/// <summary>
		/// Hook for subclasses that need more than UpdateHsvAtPoint; by default it forwards to it.
		/// </summary>
		protected virtual void UpdateHSVWithValuesAtPoint(Point p)
		{
			UpdateHsvAtPoint(p);
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			// Editing begins on every press and is paired with EndEditing in OnMouseUp.
			BasicCommands.BeginEditing();
			base.OnMouseDown(e);

			var position = KosherizePosition(e.GetPosition(this));
			UpdateHSVWithValuesAtPoint(position);
			UpdateMarkerPosition();

			// Capture keeps moves and the release coming here while the pointer is outside the
			// control.
			this.CaptureMouse();
			IsDragging = true;
			e.Handled = true;
		}

		protected void OnMouseMove(object sender, MouseEventArgs e)
		{
			base.OnMouseMove(e);

			// Only moves during a drag with the left button still down change values.
			if (IsDragging && e.LeftButton == MouseButtonState.Pressed)
			{
				var position = KosherizePosition(e.GetPosition(this));
				UpdateHSVWithValuesAtPoint(position);
				UpdateMarkerPosition();
				InvalidateVisual();
				Mouse.Synchronize();
			}
		}

		private Point KosherizePosition(Point p)
		{
			// Clamps X into 0..ActualWidth and Y into 0..ActualHeight; for example, (-5, 300) on a
			// 200 by 100 control becomes (0, 100).
			return new Point(Math.Min(Math.Max(p.X, 0.0), this.ActualWidth), Math.Min(Math.Max(p.Y, 0.0), this.ActualHeight));
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			// EndEditing runs on every button release, even without a drag.
			BasicCommands.EndEditing();
			base.OnMouseUp(e);

			if (IsDragging)
			{
				this.ReleaseMouseCapture();
				IsDragging = false;
			}
			InvalidateVisual();
			e.Handled = true;
		}

		protected override Size MeasureOverride(Size constraint)
		{
			// Takes all offered space; on an infinite axis the template's desired size is used.
			var desired = base.MeasureOverride(constraint);
			return new Size(double.IsInfinity(constraint.Width) ? desired.Width : constraint.Width,
				double.IsInfinity(constraint.Height) ? desired.Height : constraint.Height);
		}

		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			return base.ArrangeOverride(arrangeBounds);
		}

		protected Color HACKColorAtPoint(Point p)
		{
			// Renders the control to a bitmap and reads the single pixel under the point.
			var image   = VisualToBitmapSource(this);

			// Clamped to the last pixel column and row; for example, x 200 on a 200-wide image
			// reads column 199.
			if (p.X > image.Width - 1)
			{
				p.X = image.Width - 1;
			}
			else if (p.X < 0)
			{
				p.X = 0;
			}

			if (p.Y > image.Height - 1)
			{
				p.Y = image.Height - 1;
			}
			else if (p.Y < 0)
			{
				p.Y = 0;
			}

			var source  = new Int32Rect((int) p.X, (int) p.Y, 1, 1);
			var crop    = new CroppedBitmap(image, source);
			var pixel   = new byte[4];

			try
			{
				// Pbgra32 stores a pixel as blue, green, red and alpha bytes premultiplied by
				// alpha. If copying fails, the error is logged and a message is shown, and the
				// zeroed buffer yields transparent black.
				crop.CopyPixels(pixel, 4, 0);
			}
			catch (Exception e)
			{
				Log.Error(e.Message);
				MessageBox.Show(GlobalExceptionResource.GlobalException_General);
			}

			return Color.FromArgb(pixel[3], pixel[2], pixel[1], pixel[0]);
		}


		public static BitmapSource VisualToBitmapSource(Visual source)
		{
				// Rendered at 96 DPI, sized from the descendant bounds truncated to whole pixels.
				// Drawing through a VisualBrush at the origin places the content at the bitmap's
				// corner regardless of the bounds' offset.
				var bounds    = VisualTreeHelper.GetDescendantBounds(source);
				var bitmap    = new RenderTargetBitmap((int) bounds.Width, (int) bounds.Height, 96, 96, PixelFormats.Pbgra32);
				var drawing   = new DrawingVisual();

				using (var context = drawing.RenderOpen())
				{
					var brush = new VisualBrush(source);
					context.DrawRectangle(brush, null, new Rect(new Point(), bounds.Size));
				}

				bitmap.Render(drawing);
				return bitmap;
		}


		protected abstract void UpdateHsvAtPoint(Point p);

		protected abstract void UpdateMarkerPosition();
	}
}
