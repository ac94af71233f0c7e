namespace Daldarix.Common.Project.Base
{
    using System;

    using Daldarix.Common.Base.Types;

    /// <summary>
    /// Pattern data for scatter arrays.
    /// </summary>
    [Serializable]
    public class ScatterPatternData : APatternData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScatterPatternData"/> class.
        /// </summary>
        public ScatterPatternData()
        {
            // Scatter offsets range from (-1,0,-1) to (1,0,1). Y is 0 at both ends, so scattering
            // stays in the ground plane by default.
            this.Distance = new Matrix34(Float3.XAxis, Float3.YAxis, Float3.ZAxis, new Float3(-1, 0, -1));
            this.DistanceMax = new Matrix34(Float3.XAxis, Float3.YAxis, Float3.ZAxis, new Float3(1, 0, 1));
            // Both limits are Identity, so by default there is no random rotation or scaling.
            this.RotationMax = this.ScaleMax = Matrix34.Identity;
            this.UniformScale = false;
        }

        /// <summary>
        /// Gets or sets the distance maximum matrix.
        /// </summary>
        /// <value>
        /// The distance maximum matrix.
        /// </value>
        public Matrix34 DistanceMax { get; set; }
        
        /// <summary>
        /// Gets or sets the rotation maximum matrix.
        /// </summary>
        /// <value>
        /// The rotation maximum matrix.
        /// </value>
        public Matrix34 RotationMax { get; set; }

        /// <summary>
        /// Gets or sets the scale maximum matrix.
        /// </summary>
        /// <value>
        /// The scale maximum matrix.
        /// </value>
        public Matrix34 ScaleMax { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to generate uniformly scaled objects without random distortions.
        /// </summary>
        public bool UniformScale { get; set; }
    }
}
