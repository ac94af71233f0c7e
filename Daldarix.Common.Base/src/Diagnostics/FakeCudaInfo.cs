namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// CUDA information of a program that does not query the CUDA runtime: no valid CUDA, no devices.
    /// </summary>
    public class FakeCudaInfo : ICudaInfo
    {
        public bool IsValid => false;

        public int DeviceCount => 0;

        public int DriverVersion => 0;
    }
}
