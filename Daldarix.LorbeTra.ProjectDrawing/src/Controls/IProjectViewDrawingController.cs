using System.Reflection;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.Controls
{
	/// <summary>
	/// A drawing controller of a project view.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public interface IProjectViewDrawingController : IDrawController
	{
	}
}
