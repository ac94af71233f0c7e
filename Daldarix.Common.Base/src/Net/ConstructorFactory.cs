/*
 * Produces a new RT through its parameterless constructor, typed as T.
 */
namespace Daldarix.Common.Base.Net
{
	public class ConstructorFactory<T,RT> : IFactory<T>
		where RT : T ,new()
	{
		public T Generate()
		{
			return new RT();
		}
	}
}
