// Stand-in for the native status record of the Iray Bridge server (neuray, not to be had): a server that is not running, alone in its cluster.
using System;
using System.Runtime.InteropServices;

internal unsafe struct BoostIrayStatus_Unmanaged
{
    private static readonly IntPtr notRunning = Marshal.StringToHGlobalAnsi("Not running");

    public int ListeningPort;

    public sbyte* RenderingState;

    public uint LocalHostId;

    public uint ClusterHostId;

    public int ConnectedMachines;

    public static BoostIrayStatus_Unmanaged* NewRaw()
    {
        var self = (BoostIrayStatus_Unmanaged*)Marshal.AllocHGlobal(sizeof(BoostIrayStatus_Unmanaged));
        *self = default;
        self->RenderingState = (sbyte*)notRunning;
        return self;
    }

    public void Dispose()
    {
    }

    public void Delete()
    {
        fixed (BoostIrayStatus_Unmanaged* self = &this)
        {
            Marshal.FreeHGlobal((IntPtr)self);
        }
    }
}
