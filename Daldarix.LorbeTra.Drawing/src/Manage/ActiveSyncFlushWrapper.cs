using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.LorbeTra.Drawing.Manage
{
    /// <summary>
    /// Routes a synchronous flush to the device context it was created with.
    /// </summary>
    internal class ActiveSyncFlushWrapper : SyncFlushWrapper
    {
        private readonly IDeviceContext deviceContext;

        /// <summary>
        /// Creates a new ActiveSyncFlushWrapper using the specified device context.
        /// </summary>
        /// <param name="dc">the device context</param>
        public ActiveSyncFlushWrapper(IDeviceContext dc)
        {
            // dc is not checked here, so a null context fails only when SyncFlush is called.
            this.deviceContext = dc;
        }

        /// <summary>
        /// Synchronously flushes the device context.
        /// </summary>
        public override void SyncFlush()
        {
            deviceContext.SynchronizeFlush();
        }
    }
}
