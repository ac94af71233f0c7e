/*
 * Turns a list into fragments of two kinds. Literal stretches are stored once with RepetitionCount
 * 1. Runs of equal neighbours are collapsed to a single object whose RepetitionCount is the run
 * length. Unpack reverses this by repeating each fragment's objects. Pack compares items with
 * object.Equals and needs runs of at least MinimumRunLength items. It caps both runs and literal
 * fragments at MaximumRunLength items, and returns an empty list for empty input.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Base.Compression
{
	/// <summary>
	/// Generic run-length encoding class
	/// </summary>
	public class RunLengthEncoder<T>
	{
        // fields
        private int minimumRunLength;
        private int maximumRunLength;

        // constructors
        public RunLengthEncoder(int minRun, int maxRun)
        {
            minimumRunLength = minRun;
            maximumRunLength = maxRun;
        }

        // properties
        public int MinimumRunLength
        {
            get { return minimumRunLength; }
            set { minimumRunLength = value; }
        }

        public int MaximumRunLength
        {
            get { return maximumRunLength; }
            set { maximumRunLength = value; }
        }

        // methods

        /// <summary>
        /// Packs an array of objects with run-length encoding.
        /// </summary>
        /// <param name="objects">Object collection to encode.</param>
        public List<RunLengthFragment<T>> Pack(List<T> objects)
        {
            List<RunLengthFragment<T>> fragments = new List<RunLengthFragment<T>>();

            int currentObjectIndex = 0;
            while (currentObjectIndex < objects.Count)
            {
                int currentRemainderLength = objects.Count - currentObjectIndex;

                // A tail no longer than the minimum run length is emitted as one literal fragment
                // without searching, so with minimum 3 a trailing X, X, X stays literal.
                if (currentRemainderLength <= minimumRunLength)
                {
                    RunLengthFragment<T> lastFragment = new RunLengthFragment<T>();

                    // take the remainder objects
                    for (int r = currentObjectIndex; r < objects.Count; r++)
                    {
                        lastFragment.Objects.Add(objects[r]);
                    }

                    fragments.Add(lastFragment);

                    break;
                }

                int runStartIndex = -1;
                int runLength = 1;

                // see if we can find a run
                for (int i = currentObjectIndex; i < objects.Count - 1; i++)
                {
                    if (object.Equals(objects[i], objects[i + 1]))
                    {
                        if(++runLength < minimumRunLength)
                        {
                            continue;
                        }

                        // Start of the runLength items ending at i + 1. For example, equal items
                        // at indices 2 to 4 give a start of 2 at i = 3 with runLength 3.
                        runStartIndex = i - (runLength - 2);

                        if(runLength >= maximumRunLength)
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (runStartIndex >= 0)
                        {
                            break;
                        }
                        else
                        {
                            runLength = 1;
                        }
                    }
                }

                // if we found no run, add the rest and finish
                if (runStartIndex < 0)
                {
                    while (currentRemainderLength > 0)
                    {
                        int fragmentLength = Math.Min(maximumRunLength, currentRemainderLength);
                        RunLengthFragment<T> lastFragment = new RunLengthFragment<T>();

                        for (int i = 0; i < fragmentLength; i++)
                        {
                            lastFragment.Objects.Add(objects[currentObjectIndex++]);
                        }

                        fragments.Add(lastFragment);

                        currentRemainderLength -= fragmentLength;
                    }

                    break;
                }

                // create a new fragment to record the jump from the current object index to run index
                if (currentObjectIndex < runStartIndex)
                {
                    int currentNonRunLength = runStartIndex - currentObjectIndex;
                    while (currentNonRunLength > 0)
                    {
                        int fragmentLength = Math.Min(maximumRunLength, currentNonRunLength);
                        RunLengthFragment<T> fragment = new RunLengthFragment<T>();

                        for (int i = 0; i < fragmentLength; i++)
                        {
                            fragment.Objects.Add(objects[currentObjectIndex++]);
                        }

                        fragments.Add(fragment);

                        currentNonRunLength -= fragmentLength;
                    }
                }

                // now add a fragment for the run
                fragments.Add(new RunLengthFragment<T>(runLength, objects[runStartIndex]));

                currentObjectIndex = runStartIndex + runLength;
            }

            return fragments;
        }

        /// <summary>
        /// Gets an array of objects from a possibly run-length encoded collection of objects.
        /// </summary>
        /// <param name="fragments">Run length fragments to decompress into objects.</param>
        public List<T> Unpack(List<RunLengthFragment<T>> fragments)
        {
            List<T> objects = new List<T>();

            foreach (RunLengthFragment<T> fragment in fragments)
            {
                // A fragment with RepetitionCount 0 contributes nothing.
                for (int r = 0; r < fragment.RepetitionCount; r++)
                {
                    objects.AddRange(fragment.Objects);
                }
            }

            return objects;
        }
	}
}
