using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// Options that are applied to the scene/renderer
    /// </summary>
    public class Options : AttributeSet
    {
        /// <summary>
        /// A clipping plane given by a point on it and its normal. ClipLight controls whether light
        /// is clipped as well.
        /// </summary>
        public class SectionPlane
        {
            public Float3 Normal { get; set; }
            public Float3 Origin { get; set; }
            public bool ClipLight { get; set; }
        }

        /// <summary>
        /// Filter size
        /// </summary>
        public double FilterSize { get; set; }

        /// <summary>
        /// Section Plane Set
        /// </summary>
        public bool EstablishSectionPlanes { get; set; }

        /// <summary>
        /// List of section planes
        /// </summary>
        public SectionPlane[] SectionPlanes { get; set; }

        public Options()
        {
            // A new Options has a filter size of 1 and no section planes. SectionPlanes stays null
            // until planes are established.
            FilterSize = 1.0;
            EstablishSectionPlanes = false;
            SectionPlanes = null;
        }
    }
}
