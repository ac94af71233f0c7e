using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Viewer.Interfaces
{
	/// <summary>
	/// Marker interface so the viewport's transactor can be resolved separately from the document's.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IViewportTransactor : ITransactor
	{
	}
}
