using System.Collections.Generic;

namespace Daldarix.VizBoost.Common.Config
{
    /// <summary>
    /// State of the Iray Bridge server and of the cluster it belongs to, as the web UI and the
    /// discovery service report it.
    /// </summary>
    public class BoostIrayStatus
    {
        public int ListeningPort { get; set; }

        public string RenderingState { get; set; }

        public uint LocalHostId { get; set; }

        public uint ClusterHostId { get; set; }

        public int ConnectedMachines { get; set; }

        public List<BoostMachineInformation> MachineInformation { get; set; } = new List<BoostMachineInformation>();
    }
}
