namespace Daldarix.Common.Project.Base
{
    using System;
    using Daldarix.Common.Base.GeometryMath;

    /// <summary>
    /// Pattern data for circle arrays.
    /// </summary>
    [Serializable]
    public class CirclePatternData : ARelativePatternData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CirclePatternData"/> class.
        /// </summary>
        public CirclePatternData()
        {
            this.MinRadians = 0.0f;
            // 2π, so by default the circle spans a full turn from 0.
            this.MaxRadians = MathConstants.PiTwo;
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
