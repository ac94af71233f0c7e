namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	/// <summary>
	/// The transactor of a document.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IDocumentTransactor : ITransactor
	{
	}
}
