/*
 * Holds four settable boolean request flags; the class has no logic of its own.
 */
using System.Reflection;

namespace Daldarix.Rendering.RenderExecutors.Manage
{
	[Obfuscation(Exclude = true)]
	public class NextFrameCommandStore
	{
		public bool DoSaveImage { get; set; }
		public bool DoOpenSavedImage { get; set; }
		public bool DoKillRenderer { get; set; }
		public bool DoCancelBackgroundRendering { get; set; }
	}
}
