// Stand-in for PresentationCore (WPF), which Mono lacks: only lets types that name ImageSource in their signatures (072's asset accessors) load under Mono.
namespace System.Windows.Media
{
	public abstract class ImageSource
	{
	}
}
