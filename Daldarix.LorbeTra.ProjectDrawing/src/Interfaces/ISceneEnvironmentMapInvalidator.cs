using System.Reflection;

namespace Daldarix.LorbeTra.ProjectDrawing.Interfaces
{
	/// <summary>
	/// Keeps the environment and ground shadow maps of a draw control in step with the document;
	/// it works through the change events it subscribes to, so it has no members.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public interface ISceneEnvironmentMapInvalidator
	{
	}
}
