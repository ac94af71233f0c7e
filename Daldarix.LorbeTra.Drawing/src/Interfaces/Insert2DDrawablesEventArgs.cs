/*
 * Event arguments carrying one drawing pass, set in the constructor and read-only afterwards.
 */
using System;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
	public class Insert2DDrawablesEventArgs : EventArgs
	{
		public IDrawingPass DrawingPass
		{
			get;
		}

		public Insert2DDrawablesEventArgs( IDrawingPass drawingPass )
		{
			DrawingPass = drawingPass;
		}
	}
}
