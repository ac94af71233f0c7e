namespace Daldarix.Common.Project.Base
{
    using System;
    using Daldarix.Common.Base.GeometryMath;

    /// <summary>
    /// Pattern data for Vee arrays.
    /// </summary>
    [Serializable]
    public class VeePatternData : ARelativePatternData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VeePatternData"/> class.
        /// </summary>
        public VeePatternData()
        {
            this.MinRadians = 0.0f;
            // π/2, so by default the vee spans a quarter turn from 0.
            this.MaxRadians = MathConstants.PiOverTwo;
        }

        /// <summary>
        /// Gets or sets the minimum radians.
        /// </summary>
        public float MinRadians { get; set; }

        /// <summary>
        /// Gets or sets the maximum radians.
        /// </summary>
        public float MaxRadians { get; set; }
    }
}
