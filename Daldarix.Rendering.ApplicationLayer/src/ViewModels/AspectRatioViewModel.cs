/*
 * Holds an editable width and height for an aspect ratio, starting at 16 by 9, and raises a change
 * notification only when one of them actually changes.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
	using System.Reflection;

	[Obfuscation(Exclude = true)]
	internal class AspectRatioViewModel : BaseViewModel
    {
		double aspectRatioWidth = 16;
		double aspectRatioHeight = 9;

		public double AspectRatioWidth
		{
			get
			{
				return aspectRatioWidth;
			}
			set
			{
				// The exact double comparison means assigning the current value again returns
				// early and raises no PropertyChanged event.
				if (aspectRatioWidth == value) return;
				else
				{
					aspectRatioWidth = value;
					RaiseThisPropertyChanged("AspectRatioWidth");
				}
			}
		}

		public double AspectRatioHeight
		{
			get
			{
				return aspectRatioHeight;
			}
			set
			{
				if (aspectRatioHeight == value) return;
				else
				{
					aspectRatioHeight = value;
					RaiseThisPropertyChanged("AspectRatioHeight");
				}
			}
		}
	}
}
