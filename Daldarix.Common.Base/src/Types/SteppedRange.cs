/*
 * SteppedRange describes Steps evenly spaced float values running from Min to Max, and converts to
 * and from "min:max:steps" text through Create(string) and ToString. SteppedRangeIterator keeps
 * its own copy of a range and advances a step counter, reading each value from GetValueAtStep.
 */
using System;
using System.Collections;
namespace Daldarix.Common.Base.Types
{
    public struct SteppedRange
    {
        public float Min { get; set; }
        public float Max { get; set; }
        public int Steps { get; set; }

        public float GetValueAtStep(int step)
        {
            // Fewer than two steps leave no interval to divide, so the range collapses to Min.
            if (Steps < 2)
            {
                return Min;
            }

            // Step 0 gives Min and step Steps-1 gives Max; with Min 0, Max 10, Steps 5, step 2
            // gives 0 + 10 * (2/4) = 5, while step 5 would give 12.5, past Max.
            return Min + (Max - Min) * ((float)step / (Steps - 1));
        }

        public static SteppedRange Create(float min, float max, int steps)
        {
            return new SteppedRange() { Min = min, Max = max, Steps = steps };
        }

        public static SteppedRange Create(string range)
        {
            var newRange = new SteppedRange();
            // Null or empty text yields the default range, which equals Empty; otherwise three
            // colon-separated parts are required, and Steps must fit in a 16-bit integer.
            if (!string.IsNullOrEmpty(range))
            {
                var rangeData = range.Split(':');
                newRange.Min = Single.Parse(rangeData[0]);
                newRange.Max = Single.Parse(rangeData[1]);
                newRange.Steps = Int16.Parse(rangeData[2]);
            }

            return newRange;
        }

        private static readonly SteppedRange empty = SteppedRange.Create(0, 0, 0);

        public static SteppedRange Empty
        {
            get { return SteppedRange.empty; }
        }

        public bool IsEmpty()
        {
            // Struct equality compares field values, so any range whose three fields are all zero
            // counts as empty.
            return this.Equals(SteppedRange.Empty);
        }

        public override string ToString()
        {
            return this.Min.ToString() + ":" + this.Max.ToString() + ":" + this.Steps.ToString();
        }
    }

    public class SteppedRangeIterator : IEnumerator
    {
        SteppedRange _range;
        float _current;
        int _step;
        readonly float _iterVal;

        public SteppedRangeIterator(SteppedRange steppedRange)
        {
            _range = steppedRange;
            _current = _range.Min;
            _iterVal = (_range.Max - _range.Min) / ((float)_range.Steps - 1);
        }

        /// <summary>
        /// Current holds Min until the first call, which moves to Min plus one step. Iteration
        /// stops after the step that reaches Max.
        /// </summary>
        public bool MoveNext()
        {
            // A range with fewer than two steps yields no values after Min.
            if (_step + 1 < _range.Steps)
            {
                _step++;
                _current = _range.GetValueAtStep(_step);
                return true;
            }

            return false;
        }

        public void Reset()
        {
            _step = 0;
            _current = _range.Min;
        }

        public Object Current
        {
            get { return _current; }
        }
    }
}
