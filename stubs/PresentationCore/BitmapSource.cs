// Stand-in for PresentationCore (WPF), which Mono lacks: lets the package data stores, whose thumbnail stores are typed on BitmapSource, load under Mono; never referenced at compile time.
namespace System.Windows.Media.Imaging
{
	public abstract class BitmapSource
	{
	}
}
