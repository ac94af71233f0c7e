namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
	/// <summary>
	/// Makes names unique.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IUniqueNamer
	{
		///<summary>
		/// Provides a unique version of the given name.
		///</summary>
		///<param name="name">the name to make unique</param>
		/// <returns>returns the unique name</returns>
		string MakeUnique(string name);
	}
}
