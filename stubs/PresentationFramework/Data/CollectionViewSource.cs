// Stand-in for PresentationFramework (WPF), which Mono lacks: only lets types that hold a CollectionViewSource in a field (074's colour picker state, which 052's palette export reads) load under Mono.
namespace System.Windows.Data
{
	public class CollectionViewSource
	{
	}
}
