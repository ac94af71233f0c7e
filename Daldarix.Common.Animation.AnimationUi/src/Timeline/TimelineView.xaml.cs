/*
 * WPF view holding a TimelineControl from its markup and exposing it to code.
 */
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Common.Animation.AnimationUi.Timeline
{
	/// <summary>
	/// Interaction logic for TimelineView.xaml
	/// </summary>
	public partial class TimelineView : UserControl
	{
		public TimelineView()
		{
			InitializeComponent();
		}

		public TimelineControl TimelineControl
		{
			// Returns the field that the markup creates for the element named timelineControl.
			get { return timelineControl; }
		}				
	}
}
