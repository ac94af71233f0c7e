namespace Daldarix.LorbeTra.Drawing.Interfaces
{
	/// <summary>
	/// One frame of an accumulated snapshot. Frames count from 1; the first clears the
	/// accumulation buffers and each later one is averaged into them.
	/// </summary>
	public class AccumulatorSimpleFrameContext : BaseFrameContext
	{
		public AccumulatorSimpleFrameContext( int accumulationFrame )
		{
			this.AccumulationFrame = accumulationFrame;
			this.AccumulationMode = accumulationFrame == 1 ? AccumulationModes.Clear : AccumulationModes.FrameAveraging;
		}
	}
}
