/*
 * Describes a material whose output is chosen by OutputType instead of a lighting model. It also
 * carries calibration values: dark and bright interpolation colors, a model projection direction
 * and depth, and a near/far depth range. Only OutputType reaches the MaterialDescription built by
 * GenerateMaterialHash. The other values are kept as properties and take part in Equals.
 */
using System;
using System.Xml.Serialization;
using Daldarix.Common.Base.Types;
using Color4F = Daldarix.Common.Base.Types.Color4F;
using Float3 = Daldarix.Common.Base.Types.Float3;

namespace Daldarix.Common.Graphics.Material
{
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class SpecialOutputMaterial : UserMaterial
    {
        public override string MaterialType { get { return ("Special"); } }
        private Color4F darkColor               = Daldarix.Common.Base.Types.Color4F.Black;
        private Color4F brightColor             = Daldarix.Common.Base.Types.Color4F.White;
        /// <summary>
        /// Not initialized, so it starts at the enum's default zero value.
        /// </summary>
        private MaterialDescription.SpecialOutputEnum outputType;
        private Float3 modelProjectionDirection = Float3.YAxis;
        private float modelProjectionDepth      = 0.0f;
        private float nearDepthRange            = 0.01f;
        /// <summary>
        /// The default depth range runs from 0.01 to 20.
        /// </summary>
        private float farDepthRange             = 20;


        public MaterialDescription.SpecialOutputEnum OutputType
        {
            get { return outputType; }
            set { outputType = value; }
        }
        public Color4F DarkColor            // Dark Color for interpolating
        {
            get { return darkColor; }
            set { darkColor = value; }
        }
        public Color4F BrightColor            // Bright Color for interpolating
        {
            get { return brightColor; }
            set { brightColor = value; }
        }

        /// <summary>
        /// Fixed at 0.1 with no setter, so XmlSerializer does not write it and Equals does not
        /// compare it.
        /// </summary>
        public float Fresnel0             // Fresnel reflection for the surface (effectively, the fraction which is specularly reflected at normal incidence)
        {
            get { return 0.1f; }
        }
        public Float3 ModelProjectionDirection             // Direction for model projection
        {
            get { return modelProjectionDirection; }
            set { modelProjectionDirection = value; }
        }
        public float ModelProjectionDepth             // Depth for model projection (use for calibration)
        {
            get { return modelProjectionDepth; }
            set { modelProjectionDepth = value; }
        }
        public float NearDepthRange             // Depth for near depth (use for calibration)
        {
            get { return nearDepthRange; }
            set { nearDepthRange = value; }
        }
        public float FarDepthRange             // Depth for far depth (use for calibration)
        {
            get { return farDepthRange; }
            set { farDepthRange = value; }
        }

        /// <summary>
        /// Vertex colors are turned off and only the output type is passed on; no lighting flags
        /// are set.
        /// </summary>
        public override MaterialDescription GenerateMaterialHash()
        {
            var materialDescription = new MaterialDescription()
            {
                EnableVertexColor = false,
                SpecialOutput = outputType
            };

            return materialDescription;
        }

        /// <summary>
        /// Always black, regardless of DarkColor and BrightColor.
        /// </summary>
        public override Daldarix.Common.Base.Types.Color4F GetPrimaryColoring()
        {
            return (Daldarix.Common.Base.Types.Color4F.Black);
        }

        /// <summary>
        /// Equal only when all seven stored fields match, with float values compared exactly using
        /// ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (!(obj is SpecialOutputMaterial))
                return false;
            var mat = (SpecialOutputMaterial) obj;
            return ((mat.darkColor == darkColor) &&
                    (mat.brightColor == brightColor) &&
                    (mat.outputType == outputType) &&
                    (mat.modelProjectionDirection == modelProjectionDirection) &&
                    (mat.modelProjectionDepth == modelProjectionDepth) &&
                    (mat.nearDepthRange == nearDepthRange) &&
                    (mat.farDepthRange == farDepthRange));
        }

        public override int GetHashCode()
        {
            return (base.GetHashCode());
        }
    }
}
