/*
 * Defines tone curves that map a normalized input to an output value, either through a parametric
 * formula chosen by an enum or by interpolating a table of samples. Both kinds share one abstract
 * Evaluate contract, so callers can hold any curve kind through the base type. ICMProfileData
 * groups three such curves, one per channel, with the matrix columns, white and black points,
 * header and tag list.
 */
using System;
using System.Reflection;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Services;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Image.ICMProfile
{
    [Serializable]
    public abstract class CurveData
    {
        /// <summary>
        /// Maps one input sample to its curve output; each subclass decides how.
        /// </summary>
        public abstract float Evaluate(float input);
    }

    [Serializable]
    public class ParametricCurveData : CurveData
    {
        [Obfuscation(Exclude = true)]
        public enum FormulaTypes
        {
            PowerOnly,
            LinearAndPower,
            LinearAndPowerWithBias,
            LinearAndPowerWithLinearBias,
            LinearAndPowerWithLinearAndFlatBias
        }

        /// <summary>
        /// Selects which branch of Evaluate runs; each branch reads only the properties its formula
        /// uses.
        /// </summary>
        public FormulaTypes FormulaType { get; set; }
        public float Power { get; set; }
        public float InputGain { get; set; }
        public float InputBias { get; set; }
        public float PostPowerBias { get; set; }
        public float LinearResponseGain { get; set; }
        public float LinearResponseBias { get; set; }
        /// <summary>
        /// An input at or above this value takes the power segment, and an input below it takes the
        /// flat or linear segment.
        /// </summary>
        public float LinearResponseThreshold { get; set; }
        /// <summary>
        /// Every formula except PowerOnly splits at LinearResponseThreshold. For
        /// LinearAndPowerWithLinearAndFlatBias with gain 1, bias 0, power 2, threshold 0.5 and
        /// PostPowerBias 0.1, input 0.6 gives 0.6² + 0.1 = 0.46.
        /// </summary>
        public override float Evaluate(float input)
        {
            switch (FormulaType)
            {
                case FormulaTypes.PowerOnly:
                    // There is no threshold here, so a negative input with a non-integer Power
                    // yields NaN from Math.Pow.
                    return (float)Math.Pow(input, Power);
                case FormulaTypes.LinearAndPower:
                    if (input >= LinearResponseThreshold)
                        return (float)Math.Pow(input * InputGain + InputBias, Power);
                    return 0.0f;
                case FormulaTypes.LinearAndPowerWithBias:
                    if (input >= LinearResponseThreshold)
                        return (float)Math.Pow(input * InputGain + InputBias, Power) + PostPowerBias;
                    return PostPowerBias;
                case FormulaTypes.LinearAndPowerWithLinearBias:
                    if (input >= LinearResponseThreshold)
                        return (float)Math.Pow(input * InputGain + InputBias, Power);
                    return LinearResponseGain * input;
                case FormulaTypes.LinearAndPowerWithLinearAndFlatBias:
                    if (input >= LinearResponseThreshold)
                        return (float)Math.Pow(input * InputGain + InputBias, Power) + PostPowerBias;
                    return LinearResponseGain * input + LinearResponseBias;
            }
            // Reached only when FormulaType holds a value outside the five named members.
            return 0.0f;
        }
    }
    public class LookupTableCurveData : CurveData
    {
        /// <summary>
        /// Samples are spaced evenly over inputs 0 to 1, with the first entry at input 0 and the
        /// last at input 1.
        /// </summary>
        public System.Collections.Generic.List<float> TableData { get; } = new System.Collections.Generic.List<float>();
        public override float Evaluate(float input)
        {
            // An empty table acts as the identity, and a single entry is read as an exponent
            // rather than as a sample.
            if (TableData.Count == 0)
                return input;
            else if (TableData.Count == 1)
                return (float)Math.Pow(input, TableData[0]);

            // Scales the input onto table positions: with 5 entries, input 0.3 gives index 1.2, so
            // the result lies 20% of the way from entry 1 to entry 2.
            float fInterpolationIndex = input * (TableData.Count - 1);
            int nInterpolationIndex = (int)Math.Floor(fInterpolationIndex);
            float fInterpolationFraction = fInterpolationIndex - nInterpolationIndex;
            // Input exactly 1 lands on the last index, which has no next entry to blend with, so
            // that entry is returned directly. Input must stay within 0 to 1, or the index falls
            // outside the list.
            if (nInterpolationIndex == TableData.Count - 1)
                return TableData[TableData.Count - 1];
            return MathHelpers.Lerp(TableData[nInterpolationIndex], TableData[nInterpolationIndex + 1], fInterpolationFraction);
        }
    }

    #region Data Classes And Enums
    /// <summary>
    /// Encapsulates all the data needed to generate a .icm file.
    /// </summary>
    [Serializable]
    public class ICMProfileData
    {
        public ICMProfileHeader ProfileHeader { get; set; }
        public System.Collections.Generic.List<TagStructure> Tags { get; set; }

        public ColorXYZ MatrixColumnR { get; set; }
        public ColorXYZ MatrixColumnG { get; set; }
        public ColorXYZ MatrixColumnB { get; set; }

        public CurveData ToneCurveR { get; set; }
        public CurveData ToneCurveG { get; set; }
        public CurveData ToneCurveB { get; set; }

        //The white point in XYZ color
        public ColorXYZ WhitePoint { get; set; }
        //The black point in XYZ color
        public ColorXYZ BlackPoint { get; set; }
    }
    #endregion
}
