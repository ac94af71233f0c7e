/*
 * Evaluates a piecewise cubic Hermite curve over float control points keyed by time. Each
 * AddControlPoint stores a point and then recomputes every segment's polynomial coefficients from
 * the first point onward, so each point's data always matches its current right-hand neighbour.
 * GetValueAtTime clamps the query into the stored time range and looks up the point that starts
 * the segment. It then evaluates that segment's cubic in a 0..1 fraction of the segment, or
 * returns the point's value unchanged when the point is marked as a jump.
 */
using System;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Animation.AnimationCore
{
    public class CubicHermiteSplineEvaluator
    {
        private readonly ComparableKeyDictionary<float, ControlPointData> timeToPointDataDictionary;
        public CubicHermiteSplineEvaluator()
        {
            // Keys are compared as floats. A lookup at a time between keys relies on the flooring
            // selector to resolve to the preceding key, because GetValueAtTime treats the result
            // as the start of the enclosing segment.
            this.timeToPointDataDictionary = new ComparableKeyDictionary<float, ControlPointData>(new FloatComparer(), new FlooringValueSelector<float>());
        }

        public void AddControlPoint(float time, float value, float tangentIn, float tangentOut, bool isJump)
        {
            // Duplicate times are rejected with an exception, so each time maps to exactly one
            // point.
            if (this.timeToPointDataDictionary.ContainsKey(time))
            {
                throw new ApplicationException("A control point with the specified time value has already been registered to this evaluator.");
            }
            this.timeToPointDataDictionary.Add(time, new ControlPointData(time, value, tangentIn, tangentOut, isJump));
            // Recomputing after every add keeps the left neighbour's coefficients correct when a
            // point is inserted between existing ones, at a cost linear in the point count.
            this.RecalculateCubics();
        }

        public bool ContainsControlPointAtTime(float time)
        {
            return this.timeToPointDataDictionary.ContainsKey(time);
        }

        public int ControlPointCount
        {
            get
            {
                return this.timeToPointDataDictionary.Count;
            }
        }

        public float GetValueAtTime(float t)
        {
            // Out-of-range times clamp to the ends; for example, with points at 0 and 2, t = 3
            // becomes 2.
            if (t < this.timeToPointDataDictionary.MinKeyValue)
            {
                t = this.timeToPointDataDictionary.MinKeyValue;
            }
            if (t > this.timeToPointDataDictionary.MaxKeyValue)
            {
                t = this.timeToPointDataDictionary.MaxKeyValue;
            }
            // End points return their stored value directly. This covers a single point, where min
            // and max coincide and no coefficients exist, and it covers the last point, which
            // never receives coefficients.
            if (t.Equals(this.timeToPointDataDictionary.MinKeyValue) ||
                t.Equals(this.timeToPointDataDictionary.MaxKeyValue))
            {
                return this.timeToPointDataDictionary[t].Value;
            }

            ControlPointData current = this.timeToPointDataDictionary[t];
            // A jump point holds its value flat until the next point instead of blending toward
            // it.
            if (current.IsJump)
            {
                return current.Value;
            }
            // Horner form of Value + L·u + S·u² + C·u³. Example: values 0 and 1, zero tangents,
            // segment length 2 give C = -2, S = 3, L = 0; at t = 1, u = 0.5 and the result is
            // 0.5·(0.5·(3 + 0.5·-2)) = 0.5.
            float valPercent = (t - current.Time) / current.TimeToNextControlPoint;
            return current.Value + valPercent*
                   (current.CubicCoefficientL + valPercent*(current.CubicCoefficientS + valPercent*current.CubicCoefficientC));
        }

        public float MinTime
        {
            get
            {
                return this.timeToPointDataDictionary.MinKeyValue;
            }
        }

        public float MaxTime
        {
            get
            {
                return this.timeToPointDataDictionary.MaxKeyValue;
            }
        }

        /// <summary>
        /// Walks consecutive key pairs from MinTime and writes the segment's coefficients into its
        /// left point. ControlPointData is a class, so these writes update the stored entries in
        /// place.
        /// </summary>
        private void RecalculateCubics()
        {
            if (this.timeToPointDataDictionary.Count < 2)
            {
                return;
            }

            float currentTime = this.MinTime;
            float tPlus1Time = this.timeToPointDataDictionary.GetNextKey(currentTime);
            ControlPointData currentData = this.timeToPointDataDictionary[currentTime];
            ControlPointData tPlus1Data = this.timeToPointDataDictionary[tPlus1Time];
            do
            {
                float differenceTime = tPlus1Time - currentTime;

                // Tangents are per unit time, so they are scaled by the segment length to fit the
                // normalized parameter. TangentOut leaves this point and the next point's
                // TangentIn arrives at it in the Hermite basis.
                currentData.CubicCoefficientC = (2.0f*(currentData.Value - tPlus1Data.Value)) + differenceTime*(currentData.TangentOut + tPlus1Data.TangentIn);
                currentData.CubicCoefficientS = (3.0f*(tPlus1Data.Value - currentData.Value)) - differenceTime*((2.0f*currentData.TangentOut) + tPlus1Data.TangentIn);
                currentData.CubicCoefficientL = currentData.TangentOut*differenceTime;
                currentData.TimeToNextControlPoint = differenceTime;

                // Stopping once the next key reaches MaxTime leaves the final point without
                // coefficients, which GetValueAtTime never reads.
                if (tPlus1Time >= this.MaxTime)
                {
                    break;
                }

                currentTime = tPlus1Time;
                tPlus1Time = this.timeToPointDataDictionary.GetNextKey(tPlus1Time);
                currentData = tPlus1Data;
                tPlus1Data = this.timeToPointDataDictionary[tPlus1Time];
            }
            while (true);
        }

        private class ControlPointData
        {
            public readonly float Time;
            public readonly float Value;
            public readonly float TangentIn;
            public readonly float TangentOut;
            public readonly bool IsJump;

            /// <summary>
            /// These mutable fields describe the segment that starts at this point, and
            /// RecalculateCubics rewrites them.
            /// </summary>
            public float CubicCoefficientC;
            public float CubicCoefficientS;
            public float CubicCoefficientL;

            public float TimeToNextControlPoint;

            public ControlPointData(float time, float value, float tangentIn, float tangentOut, bool isJump)
            {
                this.Time = time;
                this.Value = value;
                this.TangentIn = tangentIn;
                this.TangentOut = tangentOut;
                this.IsJump = isJump;
            }
        }
    }
}
