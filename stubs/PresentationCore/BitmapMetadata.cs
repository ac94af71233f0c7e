// Stand-in for PresentationCore (WPF), which Mono lacks: only lets the image plug-ins, whose Save names BitmapMetadata, load under Mono; never referenced at compile time.
namespace System.Windows.Media.Imaging
{
	public class BitmapMetadata
	{
	}
}
