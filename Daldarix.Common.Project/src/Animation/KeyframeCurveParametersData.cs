/*
 * Holds one keyframe's curve settings: in and out tangent rules, tangents, tensions and eases,
 * defaulting to Cardinal or 0.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daldarix.Common.Project.Animation
{
	[System.Serializable]
    [System.Reflection.Obfuscation(Exclude = true)]
	public class KeyframeCurveParametersData
	{
        /// <summary>
        /// XmlSerializer writes enum members by name; Cardinal is first and therefore 0, the CLR
        /// default that DefaultValue and the predominant-rule queries both assume.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public enum KeyframeTangentRule
        {
            Cardinal,
            Linear,
            Flat,
            Jump,
            Fixed,
            Mirrored,
            Weighted,
            LinkedInOut,
            AutoSmooth,
        }

		/// <summary>
		/// XmlSerializer leaves out a property equal to its DefaultValue, and the matching CLR
		/// default restores it on read.
		/// </summary>
		[DefaultValue(KeyframeTangentRule.Cardinal)]
		public KeyframeTangentRule TangentRuleIn { get; set; }

		[DefaultValue(KeyframeTangentRule.Cardinal)]
		public KeyframeTangentRule TangentRuleOut { get; set; }

		[DefaultValue(0f)]
		public float TangentIn { get; set; }

		[DefaultValue(0f)]
		public float TangentOut { get; set; }

		[DefaultValue(0f)]
		public float TensionIn { get; set; }

		[DefaultValue(0f)]
		public float TensionOut { get; set; }

		[DefaultValue(0f)]
		public float EaseIn { get; set; }

		[DefaultValue(0f)]
		public float EaseOut { get; set; }
	}
}
