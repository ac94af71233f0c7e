namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	/// <summary>
	/// Data held in the api for a mapped document node.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface INodeMapData : INodeMapCommon
	{
	}
}
