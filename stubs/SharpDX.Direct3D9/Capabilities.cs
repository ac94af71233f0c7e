// Stand-in for SharpDX.Direct3D9 (not served): the device capabilities an adapter reports.
namespace SharpDX.Direct3D9
{
    public class Capabilities
    {
        public DeviceCaps DeviceCaps { get; set; }
    }
}
