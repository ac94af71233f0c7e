using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

namespace Daldarix.Raytrace.Neuray.Viewer.Drawing
{
	/// <summary>
	/// A project drawing strategy that shows the ray-traced image in the viewport.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface INeurayDisplayDrawingStrategy : IProjectDrawingStrategy
	{
	}
}
