/*
 * Evaluates a quaternion rotation over time between keyed control points. Adding a point stores it
 * and then relinks every point to its successor: the successor's value and PrevPartial are copied
 * into the point and the segment length is recorded. GetValueAtTime clamps the query to the stored
 * range and finds the point that starts the segment. Unless that point is a jump, it spherically
 * interpolates from the point's value toward the copied successor value by the fraction of the
 * segment elapsed.
 */
using System;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Animation.AnimationCore
{
    // Quaternion version of a spline curve
    public class CubicQuaternionSplineEvaluator
    {
        private readonly ComparableKeyDictionary<float, QuaternionControlPointData> timeToPointDataDictionary;
        public CubicQuaternionSplineEvaluator()
        {
            // A lookup at a time between keys relies on the flooring selector to resolve to the
            // preceding key, which GetValueAtTime uses as the segment start.
            this.timeToPointDataDictionary = new ComparableKeyDictionary<float, QuaternionControlPointData>(new FloatComparer(), new FlooringValueSelector<float>());
        }

        public void AddControlPoint(float time, Quaternion value, Quaternion prevPartial, Quaternion nextPartial, bool isJump)
        {
            // Duplicate times are rejected with an exception, so each time has one point.
            if (this.timeToPointDataDictionary.ContainsKey(time))
            {
                throw new ApplicationException("A control point with the specified time value has already been registered to this evaluator.");
            }
            this.timeToPointDataDictionary.Add(time, new QuaternionControlPointData(time, value, prevPartial, nextPartial, isJump));
            // Relinking after every add matters because inserting a point between two others
            // changes which successor the earlier point must copy.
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

        public Quaternion GetValueAtTime(float t)
        {
            // Out-of-range times clamp to the ends; for example, with points at 1 and 3, t = 0
            // becomes 1.
            if (t < this.timeToPointDataDictionary.MinKeyValue)
            {
                t = this.timeToPointDataDictionary.MinKeyValue;
            }
            if (t > this.timeToPointDataDictionary.MaxKeyValue)
            {
                t = this.timeToPointDataDictionary.MaxKeyValue;
            }
            // End points return their stored value directly, including the single-point case,
            // where min and max coincide and nothing is linked.
            if (t.Equals(this.timeToPointDataDictionary.MinKeyValue) ||
                t.Equals(this.timeToPointDataDictionary.MaxKeyValue))
            {
                return this.timeToPointDataDictionary[t].Value;
            }

            QuaternionControlPointData current = this.timeToPointDataDictionary[t];
            // A jump point holds its rotation until the next point.
            if (current.IsJump)
            {
                return current.Value;
            }
            // Fraction of the segment elapsed; for example, a point at 1 whose next point is at 3
            // gives 0.5 at t = 2, halfway from Value to Next. Only Value and Next take part in
            // this interpolation.
            float valPercent = (t - current.Time)/current.TimeToNextControlPoint;
            return Quaternion.SlerpCloseAngle(current.Value, current.Next, valPercent);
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
        /// Walks consecutive key pairs from MinTime. QuaternionControlPointData is a class, so
        /// assigning to currentData updates the stored entry.
        /// </summary>
        private void RecalculateCubics()
        {
            if (this.timeToPointDataDictionary.Count < 2)
            {
                return;
            }

            float currentTime = this.MinTime;
            float tPlus1Time = this.timeToPointDataDictionary.GetNextKey(currentTime);
            QuaternionControlPointData currentData = this.timeToPointDataDictionary[currentTime];
            QuaternionControlPointData tPlus1Data = this.timeToPointDataDictionary[tPlus1Time];

            do
            {
                // Set the Next and NextPrevPartial members of the current node data to the Value and PrevPartial members of the next node's data.
                if (tPlus1Data != null)
                {
                    currentData.Next = tPlus1Data.Value;
                    currentData.NextPrevPartial = tPlus1Data.PrevPartial;
                }
                else
                {
                    currentData.Next = currentData.Value;
                    currentData.NextPrevPartial = currentData.Value; 
                }

                float differenceTime = tPlus1Time - currentTime;
                currentData.TimeToNextControlPoint = differenceTime;
                

                // The final point is never linked to a successor; GetValueAtTime returns its value
                // directly at MaxTime.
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

        private class QuaternionControlPointData
        {
            public readonly float Time;
            public readonly Quaternion Value;
            public readonly Quaternion PrevPartial;
            public readonly Quaternion NextPartial;
            public readonly bool IsJump;

            /// <summary>
            /// These fields are filled from the successor during recalculation. They stay at their
            /// defaults until a second point exists, and only interior times read them.
            /// </summary>
            public Quaternion Next;
            public Quaternion NextPrevPartial;

            public float TimeToNextControlPoint;

            public QuaternionControlPointData(float time, Quaternion value, Quaternion prevPartial, Quaternion nextPartial, bool isJump)
            {
                this.Time = time;
                this.Value = value;
                this.PrevPartial = prevPartial;
                this.NextPartial = nextPartial;
                this.IsJump = isJump;
            }
        }
    }
}
