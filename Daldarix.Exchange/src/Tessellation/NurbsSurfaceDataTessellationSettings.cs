/*
 * Holds the tolerances and edge-length limit passed to an INurbsSurfaceDataTessellator.
 */
namespace Daldarix.Exchange.Tessellation
{
    public class NurbsSurfaceDataTessellationSettings
    {
        public double DistTolerance { get; set; }
        public double NormalAngleTolerance { get; set; }
        public double MaxEdgeLength { get; set; }
    }
}
