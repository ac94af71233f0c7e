/*
 * Declares a context whose drawing toolkit is bound to the NeurayDrawingToolkit implementation by
 * the Implementation attribute.
 */
using Daldarix.Raytrace.Neuray.Viewer.Drawing;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Raytrace.Neuray.Viewer.Contexts
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface INeurayContext
	{
		[Implementation(typeof(NeurayDrawingToolkit))]
		INeurayDrawingToolkit NeurayDrawingToolkit { get; }
	}
}
