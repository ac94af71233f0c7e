// Stand-in for PresentationCore (WPF), which Mono lacks: only lets types that name D3DImage in their fields or signatures (050's frame contexts) load under Mono.
namespace System.Windows.Interop
{
	public class D3DImage
	{
	}
}
