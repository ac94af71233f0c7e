/*
 * Owns a native status block, created on construction, and a native adapter pointer, and releases
 * them through one path that calls Shutdown before disposing and deleting the status block.
 * RefreshConfig restarts the adapter by calling Shutdown and then Initialize.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.VizBoost.Common.Config;
using Daldarix.VizBoost.Common.Interfaces;
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Daldarix.VizBoost.Iray
{
    public unsafe partial class BoostIrayAdapter : IBoostIrayAdapter, IDisposable
    {
        BoostIrayAdapter_Unmanaged* iray;
        BoostIrayStatus_Unmanaged* status;

        public BoostIrayAdapter()
        {
            status = BoostIrayStatus_Unmanaged.NewRaw();
        }

        private void FinalizeResources()
        {
            ReleaseUnmanagedResources();
        }

        private void ReleaseUnmanagedResources()
        {
            Shutdown();
            if (status != null)
            {
                status->Dispose();
                status->Delete();
            }
            // Clearing the pointer lets a repeated release skip the status block instead of
            // disposing and deleting it twice.
            status = null;
        }

        public virtual void RefreshConfig()
        {
            // Shutdown runs first so Initialize starts from a stopped adapter.
            Shutdown();
            Initialize();
        }

        public static ILog Log = LogManager.GetLogger();

        private Settings Settings
        {
            get { return Settings.Default; }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches run the same release, so the disposing flag does not change behaviour.
            if (disposing)
            {
                ReleaseUnmanagedResources();
            }
            else
            {
                ReleaseUnmanagedResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
