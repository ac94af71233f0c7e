/*
 * Event arguments for drawing one frame, carrying the controller, the target draw control, the
 * queued frame type and an accumulation frame count, all settable after construction.
 */
using System;

using Daldarix.Common.Interfaces.Drawing;

using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
	public class FrameDrawArgs : EventArgs
	{
		public IDrawController DrawController { get; set; }
		public IDrawControl DrawControl { get; set; }
		public QueueFrameType FrameType { get; set; }
		public int AccumulationFrameCount { get; set; }
		public FrameDrawArgs( IDrawController drawController, IDrawControl drawControl, QueueFrameType frameType, int accumCount )
		{
			DrawController = drawController;
			DrawControl = drawControl;
			FrameType = frameType;
			AccumulationFrameCount = accumCount;
		}
	}
}
