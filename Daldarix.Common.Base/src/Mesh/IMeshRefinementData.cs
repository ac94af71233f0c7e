using System;
using System.ComponentModel;
using Daldarix.Common.Base.Types;
using System.Reflection;

namespace Daldarix.Common.Base.Mesh
{
    /// <summary>
    /// Define the contract for mesh refinement information that is stored on various nodes.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IMeshRefinementData : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// The desired refinement
        /// </summary>
        MeshRefinementMode MeshRefinement
        {
            // Selects which refinement approach applies to the values below.
            get; set;
        }

        /// <summary>
        /// The maximum allowable deviation from the original mesh, in millimeters.
        /// </summary>
        double DistTolerance
        {
            // Measured in millimeters; smaller values keep the mesh closer to the source.
            get; set;
        }

        /// <summary>
        /// The maximum allowable in-plane deviation from the original mesh, in degrees
        /// </summary>
        double NormalAngleTolerance
        {
            // Measured in degrees, not radians.
            get; set;
        }

        /// <summary>
        /// Whether to use the edge length value to limit triangle size
        /// </summary>
        bool UseMaxEdgeLength
        {
            // When false, MaxEdgeLength does not limit triangle size.
            get; set;
        }

        /// <summary>
        /// The maximum edge length to allow in any triangle, in millimeters
        /// </summary> 
        double MaxEdgeLength
        {
            // Only takes effect while UseMaxEdgeLength is true.
            get; set;
        }

        /// <summary>
        /// The quality of the mesh refinement which is between 0 and 1. 1 being best/longer processing.
        /// </summary>
        double TessellationQuality
        {
            // Expected in the range 0 to 1; for example, 0.5 trades processing time against
            // quality halfway between the two ends.
            get; set;
        }
    }
}
