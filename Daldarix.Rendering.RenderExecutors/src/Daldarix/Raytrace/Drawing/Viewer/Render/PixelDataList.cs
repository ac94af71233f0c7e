/*
 * Gives a plain list of composed pixel data the IComposedPixelDataList interface type.
 */
using System.Collections.Generic;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;

namespace Daldarix.Raytrace.Drawing.Viewer.Render
{
	public class PixelDataList : List<IComposedPixelData>, IComposedPixelDataList
	{
	}
}
