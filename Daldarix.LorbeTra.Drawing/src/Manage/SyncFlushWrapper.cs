/*
 * Abstract synchronous-flush hook; the internal inactive variant's SyncFlush does nothing.
 */
namespace Daldarix.LorbeTra.Drawing.Manage
{
	public abstract class SyncFlushWrapper
	{
		public abstract void SyncFlush();
	}

	internal class InactiveSyncFlushWrapper : SyncFlushWrapper
	{
		public override void SyncFlush()
		{
		}
	}
}
