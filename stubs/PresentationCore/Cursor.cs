// Stand-in for PresentationCore (WPF), which Mono lacks: only lets types that name Cursor in their signatures (052's mouse and camera actors) load under Mono.
namespace System.Windows.Input
{
	public sealed class Cursor
	{
	}
}
