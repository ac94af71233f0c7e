/*
 * Lets callers warn that the next frame will be slow, optionally with a message, report each
 * rendered frame, and shut the manager down.
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces.Threading
{
	[Obfuscation(Exclude = true)]
	public interface ISlowFrameManager
	{
		void NextFrameWillBeParticularlySlow();
		void NextFrameWillBeParticularlySlow(string message);
		void FrameRendered();
		void Shutdown();
	}
}
