using Daldarix.Common.Graphics.Interfaces.Draw;
using System;

namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// ProceduralScreenCubeFaceData represents a single face of a Cube that originates at the camera and is of an unspecified size
    /// </summary>
    [Serializable]
    public class ProceduralScreenCubeFaceData: ProceduralMeshData
    {
        /// <summary>
        /// Defaults to the enum's zero value when the parameterless constructor is used, for
        /// example by XML deserialization.
        /// </summary>
        CubeMapFaceEnum face;  

        /// <summary>
        /// Cube Face
        /// </summary>
        public CubeMapFaceEnum Face
        {
            get => face;
            set => face = value;
        }

        /// <summary>
        /// Parameterless constructor kept for XML serialization.
        /// </summary>
        public ProceduralScreenCubeFaceData() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProceduralScreenCubeFaceData(CubeMapFaceEnum whichface) => face = whichface;
    }
}
