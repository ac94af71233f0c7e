namespace Daldarix.VizBoost.Common.Config
{
    /// <summary>
    /// One host of the Iray cluster.
    /// </summary>
    public class BoostMachineInformation
    {
        public uint HostId { get; set; }

        public string HostName { get; set; }
    }
}
