/*
 * WPF marker control whose Type dependency property decides which row of its grid holds the
 * element named line, while LineBrush stores a brush that is white by default.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Daldarix.Common.Animation.AnimationUi.Timeline
{
	/// <summary>
	/// Interaction logic for TimelineMarker.xaml
	/// </summary>
	public partial class TimelineMarker : UserControl
	{
		public static readonly DependencyProperty TypeProperty =
			DependencyProperty.Register("Type", typeof(TimelineMarkerType), typeof(TimelineMarker),
				new PropertyMetadata(TimelineMarkerType.Current, OnTypePropertyChanged));

		public static readonly DependencyProperty LineBrushProperty =
			DependencyProperty.Register("LineBrush", typeof(Brush), typeof(TimelineMarker),
				new PropertyMetadata(new SolidColorBrush(Colors.White)));

		private static void OnTypePropertyChanged(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			((TimelineMarker)d).OnTypePropertyChanged((TimelineMarkerType)e.NewValue);
		}

		private void OnTypePropertyChanged(TimelineMarkerType value)
		{
			// Workspace start and end markers move line to row 1, and every other type, including
			// the default Current, uses row 0.
			if (value == TimelineMarkerType.WorkspaceEnd || value == TimelineMarkerType.WorkspaceStart)
			{
				Grid.SetRow(line, 1);
			}
			else
			{
				Grid.SetRow(line, 0);
			}
		}


		public TimelineMarker()
		{
			InitializeComponent();
			// The changed callback does not run for the default value, so the row is set here,
			// after InitializeComponent has created line.
			OnTypePropertyChanged(Type);
		}

		public TimelineMarkerType Type
		{
			get { return (TimelineMarkerType)GetValue(TypeProperty); }
			set { SetValue(TypeProperty, value); }
		}

		public Brush LineBrush
		{
			get { return (Brush)GetValue(LineBrushProperty); }
			set { SetValue(LineBrushProperty, value); }
		}
	}
}
