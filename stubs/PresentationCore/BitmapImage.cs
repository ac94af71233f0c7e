// Stand-in for PresentationCore (WPF), which Mono lacks: only lets types that name BitmapImage in their fields or signatures (050's post draw pass and snapshots) load under Mono.
namespace System.Windows.Media.Imaging
{
	public class BitmapImage : BitmapSource
	{
	}
}
