/*
 * Draws a hue bar as a red, yellow, green, cyan, blue, magenta, red gradient along its
 * Orientation, and maps pointer positions on that axis to HueHsv from 0 to 360. The ColorMap base
 * handles the mouse and calls UpdateHsvAtPoint and UpdateMarkerPosition. This class rebuilds its
 * thin marker bar on load and whenever layout changes its size or orientation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls.ColorControls
{
	public class ColorHueSlider : ColorMap
	{
		/// <summary>
		/// Registered without metadata, so it defaults to Horizontal, the first Orientation value.
		/// </summary>
		public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
			"Orientation",
			typeof(Orientation),
			typeof(ColorHueSlider));

		static ColorHueSlider()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorHueSlider), new FrameworkPropertyMetadata(typeof(ColorHueSlider)));
		}

		/// <summary>
		/// Size and orientation the marker was last built for, compared in
		/// ColorHueSlider_LayoutUpdated.
		/// </summary>
		private Size markerSize;
		private Orientation markerOrientation;

		public ColorHueSlider()
		{
			Loaded += OnLoaded;
			LayoutUpdated += ColorHueSlider_LayoutUpdated;
		}

		private void OnLoaded(object sender, System.EventArgs e)
		{
			UpdateMarker();
		}

		/// <summary>
		/// Rebuilt after a layout pass that changed the size or orientation, so the marker spans the current height or width.
		/// </summary>
		private void ColorHueSlider_LayoutUpdated(object sender, System.EventArgs e)
		{
			if (RenderSize == markerSize && Orientation == markerOrientation)
			{
				return;
			}
			markerSize = RenderSize;
			markerOrientation = Orientation;
			UpdateMarker();
		}

		public void UpdateMarker()
		{
			if (Orientation == Orientation.Horizontal)
			{
				// A 5-unit band with a transparent fill and a white 2-unit outline, spanning the
				// full height and moved along X by MarkerTransform.
				Marker = new GeometryDrawing(
					new SolidColorBrush(Color.FromArgb(0, 255, 255, 255)),
					new Pen(Brushes.White, 2),
					new RectangleGeometry(new Rect(0, 0, 5, RenderSize.Height)));
			}
			else if (Orientation == Orientation.Vertical)
			{
				Marker = new GeometryDrawing(
					new SolidColorBrush(Color.FromArgb(0, 255, 255, 255)),
					new Pen(Brushes.White, 2),
					new RectangleGeometry(new Rect(0, 0, RenderSize.Width, 5)));
			}
			InvalidateVisual();
		}

		public Orientation Orientation
		{
			get { return (Orientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			var gradient = new LinearGradientBrush();

			gradient.StartPoint = new Point(0, 0);
			// Gradient points are relative to the bounds, so the stops at each sixth fall evenly
			// along the bar whatever its size.
			gradient.EndPoint = Orientation == Orientation.Vertical ? new Point(0, 1) : new Point(1, 0);

			gradient.GradientStops.Add(new GradientStop(Colors.Red, 0));
			gradient.GradientStops.Add(new GradientStop(Colors.Yellow, (double)1 / 6));
			gradient.GradientStops.Add(new GradientStop(Colors.Green, (double)2 / 6));
			gradient.GradientStops.Add(new GradientStop(Colors.Cyan, (double)3 / 6));
			gradient.GradientStops.Add(new GradientStop(Colors.Blue, (double)4 / 6));
			gradient.GradientStops.Add(new GradientStop(Colors.Fuchsia, (double)5 / 6));
			gradient.GradientStops.Add(new GradientStop(Colors.Red, 1));

			drawingContext.DrawRectangle(gradient, new Pen(this.BorderBrush, this.BorderThickness.Top),
				new Rect(this.RenderSize));

			var drawing = new DrawingGroup();
			// The marker is drawn over the gradient, offset by MarkerTransform.
			drawing.Children.Add(Marker);
			drawing.Transform = MarkerTransform;

			drawingContext.DrawDrawing(drawing);
		}

		protected override void UpdateHsvAtPoint(Point p)
		{
			double hue;

			if (Orientation == Orientation.Horizontal)
			{
				// Linear mapping: for example, x 50 on a 200-wide bar gives hue 90. ColorMap
				// clamps the point first, so hue stays within 0 to 360.
				hue = p.X / this.ActualWidth * 360;
			}
			else
			{
				hue = p.Y / this.ActualHeight * 360;
			}

			if (HueHsv != hue)
			{
				HueHsv = hue;
			}
		}

		protected override void UpdateMarkerPosition()
		{
			if (Orientation == Orientation.Horizontal)
			{
				// Inverse of UpdateHsvAtPoint: hue 90 on a 200-wide bar puts the marker's left
				// edge at 50.
				MarkerTransform.X = (HueHsv / 360.0) * this.RenderSize.Width;
			}
			else if (Orientation == Orientation.Vertical)
			{
				MarkerTransform.Y = HueHsv / 360.0 * this.RenderSize.Height;
			}
		}
	}
}
