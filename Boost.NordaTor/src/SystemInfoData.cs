namespace Boost.NordaTor
{
    /// <summary>
    /// One machine of the cluster as the node list shows it: its role, name, address, GPUs, video
    /// memory, CPU, CUDA support, hub connection id (empty for this machine) and enabled flag.
    /// </summary>
    public class SystemInfoData
    {
        public SystemInfoData(ClientRole role, string machineName, string ipAddress, string gpu, string vram, string cpu,
            bool hasCudaGPU, string connectionId, bool enabled)
        {
            Role = role;
            MachineName = machineName;
            IPAddress = ipAddress;
            GPU = gpu;
            VRAM = vram;
            CPU = cpu;
            HasCudaGPU = hasCudaGPU;
            ConnectionId = connectionId;
            Enabled = enabled;
        }

        public ClientRole Role { get; }

        public string MachineName { get; }

        public string IPAddress { get; }

        public string GPU { get; }

        public string VRAM { get; }

        public string CPU { get; }

        public bool HasCudaGPU { get; }

        public string ConnectionId { get; }

        public bool Enabled { get; set; }
    }
}
