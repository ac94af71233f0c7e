/// <summary>
/// Reports whether denoiser modes are available by querying Module1.mib: OptiX HDR with its default
/// arguments, and Intel OID specifically on the CPU device.
/// </summary>
public class StellarApi
{
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static bool SupportsOptixHDRDenoising()
    {
        return Module1.mib(Stellar.DenoiserMode.OptixHdr);
    }


    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static bool SupportsIntelOID()
    {
        return Module1.mib(Stellar.DenoiserMode.IntelOid, Stellar.Device.Cpu);
    }
};
