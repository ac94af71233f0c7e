using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// compression for C.O.M.
    /// </summary>
    [Serializable]
    public class PRTData
    {
        /// <summary>
        /// Some structures explicitly store the product of the material color and the IBL coefficients. Not sure why 
        /// we do this but you can cache the base environment coefficients here
        /// </summary>
        private Float3[] baseEnvironmentCoeffs = new Float3[9];
        /// <summary>
        /// Gets and sets the 27x32bit base enviroment coefficients.
        /// </summary>
        public Float3[] BaseEnvironmentCoeffs
        {
            // The setter replaces the array outright, so nothing enforces the nine-entry length
            // after assignment.
            get { return baseEnvironmentCoeffs; }
            set { baseEnvironmentCoeffs = value; }
        }

        /// <summary>
        /// If this value is not null, it extracts the data in compressed 8 bit format
        /// </summary>
        private List<byte> compressedSelfShadowCoeffs = null;

        /// <summary>
        /// Gets/sets the compressed PRT coefficients
        /// </summary>
        public List<byte> CompressedSelfShadowCoeffs
        {
            get { return compressedSelfShadowCoeffs; }
            set { compressedSelfShadowCoeffs = value; }
        }

        /// <summary>
        /// Null after the parameterless constructor; only the numverts constructor creates both
        /// lists.
        /// </summary>
        private List<float> selfShadowCoeffs = null;

        /// <summary>
        /// Gets or sets the PRT coefficients.
        /// </summary>
        /// <value>
        /// The PRT coefficients.
        /// </value>
        public List<float> SelfShadowCoeffs
        {
            get { return selfShadowCoeffs; }
            set { selfShadowCoeffs = value; }
        }

        /// <summary>
        /// Scale and bias only apply when CompressedSelfShadowCoeffs is in use.
        /// </summary>
        private float prtCoeffScale;

        /// <summary>
        /// Gets/sets the scale to convert from the 'standard' precision of the PRTCoeffs to the compressed precision.
        /// </summary>
        public float PrtCoeffScale
        {
            get { return prtCoeffScale; }
            set { prtCoeffScale = value; }
        }

        private float prtCoeffBias;

        /// <summary>
        /// Gets/sets the bias to convert from the 'standard' precision of the PRTCoeffs to the compressed precision.
        /// </summary>
        public float PrtCoeffBias
        {
            get { return prtCoeffBias; }
            set { prtCoeffBias = value; }
        }

        /// <summary>
        /// Defaults to false, so a new instance counts as not yet smoothed.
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

        /// <summary>
        /// Initializes a new instance of the <see cref="PRTData" /> class.
        /// </summary>
        public PRTData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PRTData" /> class.
        /// </summary>
        /// <param name="numverts">The numverts.</param>
        public PRTData(int numverts)
        {
            // Sets capacity for nine coefficients per vertex, but the lists start empty (Count 0).
            // Example: 100 vertices reserves 900 entries. A negative numverts throws.
            compressedSelfShadowCoeffs = new List<byte>(numverts * 9);
            // Shares the nine-per-vertex sizing with the compressed list, so both have room for
            // the same number of entries.
            selfShadowCoeffs = new List<float>(numverts * 9);
        }
    }
}
