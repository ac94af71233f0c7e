using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// Lightmap classid
    /// </summary>
    [Serializable]
    public class AOMeshData
    {
        /// <summary>
        /// Null until assigned; the float and byte coefficient lists are independent, and either or
        /// both may be absent.
        /// </summary>
        private List<byte> compressedAOCoeffs = null;

        /// <summary>
        /// Gets/sets the compressed AO coefficients
        /// </summary>
        public List<byte> CompressedAOCoeffs
        {
            get { return compressedAOCoeffs; }
            set { compressedAOCoeffs = value; }
        }

        private List<float> aoCoeffs = null;

        /// <summary>
        /// Gets or sets the AO coefficients.
        /// </summary>
        /// <value>
        /// The AO coefficients.
        /// </value>
        public List<float> AOCoeffs
        {
            get { return aoCoeffs; }
            set { aoCoeffs = value; }
        }

        /// <summary>
        /// Scale and bias describe how the compressed coefficients relate to the float ones; they
        /// are only meaningful when CompressedAOCoeffs is set.
        /// </summary>
        private float aoCoeffScale;

        /// <summary>
        /// Gets/sets the scale to convert from the 'standard' precision of the PRTCoeffs to the compressed precision.
        /// </summary>
        public float AoCoeffScale
        {
            get { return aoCoeffScale; }
            set { aoCoeffScale = value; }
        }

        private float aoCoeffBias;

        /// <summary>
        /// Gets/sets the bias to convert from the 'standard' precision of the PRTCoeffs to the compressed precision.
        /// </summary>
        public float AoCoeffBias
        {
            get { return aoCoeffBias; }
            set { aoCoeffBias = value; }
        }

        /// <summary>
        /// Defaults to false, so a newly built instance counts as not yet smoothed.
        /// </summary>
        private bool beenSmoothed = false;

        /// <summary>
        /// Gets/sets whether this has been smoothed before.
        /// </summary>
        public bool BeenSmoothed
        {
            get { return beenSmoothed; }
            set { beenSmoothed = value; }
        }
    }
}
