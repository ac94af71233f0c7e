// Stand-in for PresentationFramework (WPF), which Mono lacks: only lets types that name Window in their signatures (020's IFileDialogManager, which 052's object creation takes) load under Mono.
namespace System.Windows
{
	public class Window
	{
	}
}
