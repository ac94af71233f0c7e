// Stand-in for PresentationCore (WPF), which Mono lacks: only lets types that name IInputElement in their signatures (020's IDrawControl, through it 050's DeviceManager) load under Mono.
namespace System.Windows
{
	public interface IInputElement
	{
	}
}
