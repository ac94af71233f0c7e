// Stand-in for the native Iray Bridge server of the VizBoost service (neuray, not to be had): it starts nothing and reports that it is not running.
using System.Runtime.InteropServices;

internal unsafe struct BoostIrayAdapter_Unmanaged
{
    public static BoostIrayAdapter_Unmanaged* NewRaw()
    {
        var self = (BoostIrayAdapter_Unmanaged*)Marshal.AllocHGlobal(sizeof(BoostIrayAdapter_Unmanaged));
        *self = default;
        return self;
    }

    /// <summary>
    /// Returns false: there is no Iray Bridge server to start.
    /// </summary>
    public bool Start(int bridgePort)
    {
        return false;
    }

    public bool IsRunning()
    {
        return false;
    }

    public void GetStatus(BoostIrayStatus_Unmanaged* status)
    {
        status->ListeningPort = 0;
        status->ConnectedMachines = 0;
    }

    public void Dispose()
    {
    }

    public void Delete()
    {
        fixed (BoostIrayAdapter_Unmanaged* self = &this)
        {
            Marshal.FreeHGlobal((System.IntPtr)self);
        }
    }
}
