namespace Daldarix.Common.Project.Base
{
    using System;

    /// <summary>
    /// Base class for relative pattern data definitions.
    /// </summary>
    [Serializable]
    public abstract class ARelativePatternData : APatternData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ARelativePatternData"/> class.
        /// </summary>
        protected ARelativePatternData()
        {
            // All three start false, so distance, rotation and scale matrices are used as given,
            // not relative.
            this.RelativeScale = this.RelativeRotation = this.RelativeDistance = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the pattern should use relative distance matricies.
        /// </summary>
        public bool RelativeDistance { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the pattern should use relative rotation matricies.
        /// </summary>
        public bool RelativeRotation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the pattern should use relative scaled matricies.
        /// </summary>
        public bool RelativeScale { get; set; }
    }
}
