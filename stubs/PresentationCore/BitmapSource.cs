// Stand-in for PresentationCore (WPF), which Mono lacks: only lets types that name BitmapSource in their fields or signatures (017's ImageManager) load under Mono.
namespace System.Windows.Media.Imaging
{
	public abstract class BitmapSource : System.Windows.Media.ImageSource
	{
	}
}
