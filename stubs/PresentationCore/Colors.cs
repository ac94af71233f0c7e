// Stand-in for PresentationCore (WPF), which Mono lacks: the named colours 074's swatches use.
namespace System.Windows.Media
{
	public static class Colors
	{
		public static Color Transparent => Color.FromArgb(0, 255, 255, 255);

		public static Color White => Color.FromRgb(255, 255, 255);
	}
}
