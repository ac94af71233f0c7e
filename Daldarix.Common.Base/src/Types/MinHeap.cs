/*
 * Binary min-heap stored in a list with 1-based indexing. Slot 0 holds a null placeholder, so a
 * node at i has its parent at i/2 and its children at 2i and 2i+1. Insert appends at heapLength
 * and sifts up. Pop moves the last live entry to the root and sifts down. heapLength marks the end
 * of the live region, and the list itself may be longer because Pop never removes slots.
 */
using System.Collections.Generic;

namespace Daldarix.Common.Base.Types
{
    public class MinHeap<T>
    {
        /// <summary>
        /// Values come out in storage (level) order, not sorted by key. Only slots 1 to
        /// heapLength-1 are live.
        /// </summary>
        public IEnumerable<T> Values
        {
            get
            {
                for (int i = 1; i < heapLength; i++)
                {
                    yield return heapdata[i].Value;
                }
                yield break;
            }
        }
        /// <summary>
        /// Entries at or past heapLength are leftovers from earlier Pops, and Insert overwrites
        /// them before growing the list.
        /// </summary>
        private readonly List<MinHeapEntry<T>> heapdata = new List<MinHeapEntry<T>>();
        /// <summary>
        /// One past the last live slot, counting the placeholder at index 0, which is why Count is
        /// heapLength - 1.
        /// </summary>
        private int heapLength;

        public MinHeap()
        {
            // Placeholder at index 0, so the root sits at 1 and the parent/child arithmetic needs
            // no offset.
            heapdata.Add(null);
            heapLength = 1;
        }

        public int Count
        {
            get { return heapLength - 1; }
        }

        public void Clear()
        {
            heapdata.Clear();
            // Unlike Pop, Clear also drops the leftover slots before restoring the placeholder.
            heapdata.Add(null);
            heapLength = 1;
        }

        public void Insert(double key, T value)
        {
            var pos = heapLength;
            var entry = new MinHeapEntry<T>();
            entry.Key = key;
            entry.Value = value;
            // Reuse a slot left behind by Pop if one exists, otherwise grow the list.
            if (heapdata.Count > heapLength)
                heapdata[heapLength] = entry;
            else
                heapdata.Add(entry);
            heapLength++;
            var parent = FindParent(pos);
            // Parent 0 is the placeholder, so the sift stops at the root. Example: inserting key 1
            // into keys [2,5,3] puts it at 4. Its parent 2 (key 5) swaps, then parent 1 (key 2)
            // swaps, then the parent is 0 and the sift stops.
            while (parent > 0)
            {
                // The comparison is strict, so an equal key stays below its parent, and the sift
                // ends as soon as heap order holds.
                if (heapdata[pos].Key < heapdata[parent].Key)
                {
                    var tmp = heapdata[parent];
                    heapdata[parent] = heapdata[pos];
                    heapdata[pos] = tmp;
                    pos = parent;
                    parent = FindParent(pos);
                }
                else
                {
                    return;
                }
            }
        }

        public T Peek()
        {
            if (heapLength > 1)
            {
                return heapdata[1].Value;
            }
            else
            {
                // An empty heap gives default(T), which cannot be told apart from a stored default
                // value.
                return default(T);
            }
        }

        /// <summary>
        /// Get the key of the first element in the queue.
        /// If the queue is empty -1.0 is returned.
        /// </summary>
        /// <returns></returns>
        public double PeekKey()
        {
            if (heapLength > 1)
            {
                return heapdata[1].Key;
            }
            else
            {
                return -1.0;
            }
        }

        public T Pop()
        {
            if (heapLength <= 1)
                return default(T);
            var val = Peek();
            // The last live entry replaces the root, and its old slot is left in the list outside
            // the live region.
            heapdata[1] = heapdata[heapLength - 1];
            heapLength--;
            var pos = 1;
            while (!IsLeaf(pos))
            {
                var child = FindLeftChild(pos);
                var rightChild = FindRightChild(pos);

                // Only the left child is live, so at most one swap is needed and nothing can lie
                // below it.
                if (rightChild >= heapLength)
                {
                    if (heapdata[child].Key < heapdata[pos].Key)
                    {
                        var tmp = heapdata[pos];
                        heapdata[pos] = heapdata[child];
                        heapdata[child] = tmp;
                    }
                    return val;
                }
                else if (heapdata[child].Key < heapdata[rightChild].Key)
                {
                    if (heapdata[child].Key < heapdata[pos].Key)
                    {
                        var tmp = heapdata[pos];
                        heapdata[pos] = heapdata[child];
                        heapdata[child] = tmp;
                        pos = child;
                    }
                    else
                    {
                        return val;
                    }
                }
                else
                {
                    if (heapdata[rightChild].Key < heapdata[pos].Key)
                    {
                        var tmp = heapdata[pos];
                        heapdata[pos] = heapdata[rightChild];
                        heapdata[rightChild] = tmp;
                        pos = rightChild;
                    }
                    else
                    {
                        return val;
                    }
                }

            }
            return val;
        }

        private bool IsLeaf(int index)
        {
            // A node is a leaf when its left child 2i is not a live slot.
            return (index * 2) >= heapLength;
        }

        private int FindParent(int index)
        {
            return index / 2;
        }


        private int FindRightChild(int index)
        {
            return (index * 2) + 1;
        }

        private int FindLeftChild(int index)
        {
            return (index * 2);
        }

        /// <summary>
        /// Key/value pair held in each heap slot.
        /// </summary>
        class MinHeapEntry<V>
        {
            public double Key;
            public V Value;

            public MinHeapEntry()
            {
            }
        }
    }
}
