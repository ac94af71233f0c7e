/*
 * Event arguments carrying one drawing pass, set in the constructor and read-only afterwards.
 */
using System;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
	public class DataLoadedEventArgs : EventArgs
	{
		public DataLoadedEventArgs( IDrawingPass drawingPass )
		{
			DrawingPass = drawingPass;
		}

		public IDrawingPass DrawingPass
		{
			get;
		}
	}
}
