/*
 * One unit of run-length output, which Unpack emits by writing its objects in order
 * RepetitionCount times. A count of 1 is a plain literal stretch. The count is fixed at
 * construction and defaults to 1.
 */
using System.Collections.Generic;

namespace Daldarix.Common.Base.Compression
{
	public class RunLengthFragment<T>
	{
        // properties
        public int RepetitionCount { get; private set; } = 1;

        public List<T> Objects { get; }

        // constructors
        public RunLengthFragment() {
            Objects = new List<T>();
        }

        public RunLengthFragment(int repetitionCount)
        {
            RepetitionCount = repetitionCount;
            Objects = new List<T>();
        }

        public RunLengthFragment(int repetitionCount, T obj)
        {
            RepetitionCount = repetitionCount;
            Objects = new List<T>();
            Objects.Add(obj);
        }

        public RunLengthFragment(int repetitionCount, List<T> objects)
        {
            RepetitionCount = repetitionCount;
            // The caller's list itself is stored, not copied, so later changes to it show in the
            // fragment.
            Objects = objects;
        }
    }
}
