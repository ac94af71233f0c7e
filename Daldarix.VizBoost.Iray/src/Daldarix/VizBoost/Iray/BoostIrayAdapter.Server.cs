/*
 * Manages the unmanaged object held in the pointer iray. Initialize creates it once and starts it
 * on Settings.BridgePort. Shutdown disposes, deletes and nulls it, so later calls see no server.
 * The finalizer calls FinalizeResources. GetCurrentStatus copies the unmanaged status fields into
 * a managed BoostIrayStatus.
 */
using Daldarix.VizBoost.Common.Config;

namespace Daldarix.VizBoost.Iray
{
    public unsafe partial class BoostIrayAdapter
    {
        ~BoostIrayAdapter()
        {
            FinalizeResources();
        }

        public bool IsRunning
        {
            // The null check comes first, so the pointer is dereferenced only when the object
            // exists.
            get { return iray != null && iray->IsRunning(); }
        }

        /// <summary>
        /// Starts the Iray Bridge server on Settings.BridgePort.
        /// </summary>
        public virtual void Initialize()
        {
            if (iray == null)
            {
                // Created only once; a later Initialize calls Start again on the same object.
                iray = BoostIrayAdapter_Unmanaged.NewRaw();
            }

            // A failed start is only logged; the object is kept.
            if (!iray->Start(Settings.BridgePort))
            {
                Log.Error("The Iray Bridge server could not be started on port " + Settings.BridgePort + ".");
            }
        }

        public virtual void Shutdown()
        {
            if (iray == null)
            {
                return;
            }

            // Dispose runs before Delete. Nulling the pointer makes a second Shutdown return
            // early.
            iray->Dispose();
            iray->Delete();
            iray = null;
        }

        public virtual BoostIrayStatus GetCurrentStatus()
        {
            if (iray != null)
            {
                // Status is filled only while the object exists; otherwise the values are those
                // last written to status.
                iray->GetStatus(status);
            }

            return new BoostIrayStatus
            {
                ListeningPort = status->ListeningPort,
                RenderingState = new string(status->RenderingState),
                LocalHostId = status->LocalHostId,
                ClusterHostId = status->ClusterHostId,
                ConnectedMachines = status->ConnectedMachines
            };
        }
    }
}
