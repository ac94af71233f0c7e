namespace Daldarix.Common.Project.Base
{
    using System;
    using System.Xml.Serialization;

    using Daldarix.Common.Base.Types;

    /// <summary>
    /// Base class for pattern data definitions.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ARelativePatternData))]
    [XmlInclude(typeof(CirclePatternData))]
    [XmlInclude(typeof(VeePatternData))]
    [XmlInclude(typeof(GridPatternData))]
    [XmlInclude(typeof(ScatterPatternData))]
    public abstract class APatternData : ICloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="APatternData"/> class.
        /// </summary>
        protected APatternData()
        {
            // The last axis argument is the translation, so the default step between pattern
            // copies is one unit along X.
            this.Distance = new Matrix34(Float3.XAxis, Float3.YAxis, Float3.ZAxis, Float3.XAxis); // matrix added at (1,0,0)
            // Both rotation and scale start as Identity, meaning no per-copy rotation or scaling.
            this.Rotation = this.Scale = Matrix34.Identity;
        }

        /// <summary>
        /// Gets or sets the distance matrix.
        /// </summary>
        /// <value>
        /// The distance matrix.
        /// </value>
        public Matrix34 Distance { get; set; }

        /// <summary>
        /// Gets or sets the rotation matrix.
        /// </summary>
        /// <value>
        /// The rotation matrix.
        /// </value>
        public Matrix34 Rotation { get; set; }

        /// <summary>
        /// Gets or sets the scale matrix.
        /// </summary>
        public Matrix34 Scale { get; set; }

        #region Implementation of ICloneable

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // A shallow copy; the matrices are copied as whatever Matrix34 copies by assignment.
            return this.MemberwiseClone();
        }
        #endregion
    }
}
