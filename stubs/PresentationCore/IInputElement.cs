// Stand-in for PresentationCore (WPF), which Mono lacks: only lets types that name IInputElement (050's frame contexts, through IDrawControl) load under Mono.
namespace System.Windows
{
	public interface IInputElement
	{
	}
}
