/*
 * Holds the settings of one exported light: its kind, color, inner and outer cone angles, two
 * intensities, three attenuation terms, an enabled flag and a name. The constructor sets the ID to
 * -1, the cone angles to 0.01 and 0.7, and both intensities to zero, and leaves the light disabled
 * until a caller fills it in.
 */
using System;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.ImportExport.GltfExporter {
    public class GltfLight {
        public int mID { get; set; }
        /// <summary>
        /// The constructor does not set this, so it starts at 0, and no ELightType member has that
        /// value because the members start at 1.
        /// </summary>
        public ELightType mLightType { get; set; }
        public enum ELightType {
            Light_Ambient = 1,
            Light_Spot = 2,
            Light_Point = 3,
            Light_Directional = 4,
            Light_Sunlight = 5
        };
        public Float3 mColor { get; set; }
        public float mInnerConeAngle { get; set; }
        public float mOuterConeAngle { get; set; }
        public float mIntensity { get; set; }
        public float mAmbientIntensity { get; set; }
        public float mConstantAttenuation { get; set; }
        public float mLinearAttenuation { get; set; }
        public float mQuadraticAttenuation { get; set; }
        public Boolean mEnabled { get; set; }
        public String mName { get; set; }

        public GltfLight() {
            mID = -1;
            mInnerConeAngle = 0.01f;
            mOuterConeAngle = 0.7f;
            mIntensity = 0.0f;
            mAmbientIntensity = 0.0f;
            mEnabled = false;
        }
    }
}
