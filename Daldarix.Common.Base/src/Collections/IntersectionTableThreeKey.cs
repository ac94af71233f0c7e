/*
 * Stores values under a three-part key (A, B, C) and answers lookups by all three key parts, by
 * any two, or by any one. Add records each (A, B, C) entry in a per-value list and gives each new
 * key part the next integer index on its axis. Remove drops a value together with all its entries.
 * Add and Remove only mark a three-dimensional grid of value lists as stale; every key lookup
 * first calls RebuildValueGridIfRequired, which regenerates that grid from the per-value lists.
 * The entry lists are therefore the source of truth, the grid acts as a cache, and one- and
 * two-key lookups scan a plane or line of it.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Base.Collections
{
    public class IntersectionTableThreeKey<KeyClassA, KeyClassB, KeyClassC, ValueClass>
    {
        /// <summary>
        /// Starts true so the first key lookup builds the grid; Add and Remove set it again, and
        /// only the rebuild clears it.
        /// </summary>
        private bool valueGridRequiresRebuild = true;

        /// <summary>
        /// Maps each distinct A key to its position on the grid's first axis; positions are handed
        /// out 0, 1, 2 in first-seen order, and the code here never reassigns or deletes them.
        /// </summary>
        private readonly Dictionary<KeyClassA, int> keyAToGridIndexDictionary;
        private readonly Dictionary<KeyClassB, int> keyBToGridIndexDictionary;
        private readonly Dictionary<KeyClassC, int> keyCToGridIndexDictionary;
        /// <summary>
        /// For each value, every key triple it was added under; the grid is rebuilt from this
        /// alone.
        /// </summary>
        private readonly Dictionary<ValueClass, List<Entry<KeyClassA, KeyClassB, KeyClassC>>> valueToEntriesDictionary;
        /// <summary>
        /// Indexed [A position, B position, C position]; a cell stays null until some entry lands
        /// there and then holds one value per matching entry. It is null until the first rebuild.
        /// </summary>
        private List<ValueClass>[, ,] valueGrid;

        /// <summary>
        /// Key triple compared by content so that List.Contains can match a freshly built triple;
        /// the internal constructor means code outside the assembly only receives entries, through
        /// GetEntries.
        /// </summary>
        public class Entry<ClassA, ClassB, ClassC>
        {
            public ClassA KeyA { get; set; }
            public ClassB KeyB { get; set; }
            public ClassC KeyC { get; set; }

            internal Entry() { }

            public override bool Equals(object obj)
            {
                Entry<ClassA, ClassB, ClassC> entry = obj as Entry<ClassA, ClassB, ClassC>;
                if (entry == null)
                    return false;

                if (!KeyA.Equals(entry.KeyA))
                    return false;

                if (!KeyB.Equals(entry.KeyB))
                    return false;

                if (!KeyC.Equals(entry.KeyC))
                    return false;

                return true;
            }

            public override int GetHashCode()
            {
                // Combines the three hashes by position, e.g. hashes 1, 2, 3 give 1 + 17 * (2 + 17
                // * 3) = 902, so the same keys in swapped positions usually hash differently.
                return KeyA.GetHashCode() + 17 * (KeyB.GetHashCode() + 17 * KeyC.GetHashCode());
            }
        }

        public IntersectionTableThreeKey()
        {
            keyAToGridIndexDictionary = new Dictionary<KeyClassA, int>();
            keyBToGridIndexDictionary = new Dictionary<KeyClassB, int>();
            keyCToGridIndexDictionary = new Dictionary<KeyClassC, int>();
            valueToEntriesDictionary = new Dictionary<ValueClass, List<Entry<KeyClassA, KeyClassB, KeyClassC>>>();
        }

        /// <summary>
        /// Exact match on all four parts, read straight from the per-value entry list, so no grid
        /// rebuild is needed; the cost grows with the number of entries for that value.
        /// </summary>
        public bool Contains(KeyClassA keyA, KeyClassB keyB, KeyClassC keyC, ValueClass value)
        {
            if (!valueToEntriesDictionary.ContainsKey(value))
                return false;

            Entry<KeyClassA, KeyClassB, KeyClassC> gridEntry = new Entry<KeyClassA, KeyClassB, KeyClassC>
            {
                KeyA = keyA,
                KeyB = keyB,
                KeyC = keyC
            };

            return valueToEntriesDictionary[value].Contains(gridEntry);
        }

        public void Add(KeyClassA keyA, KeyClassB keyB, KeyClassC keyC, ValueClass value)
        {
            // Set before the duplicate check, so even a rejected Add makes the next lookup rebuild
            // the grid.
            valueGridRequiresRebuild = true;

            if (!valueToEntriesDictionary.ContainsKey(value))
                valueToEntriesDictionary.Add(value, new List<Entry<KeyClassA, KeyClassB, KeyClassC>>());

            Entry<KeyClassA, KeyClassB, KeyClassC> gridEntry = new Entry<KeyClassA, KeyClassB, KeyClassC>
            {
                KeyA = keyA,
                KeyB = keyB,
                KeyC = keyC
            };

            // Only an identical value plus key triple is rejected; the same triple may carry
            // several different values, which then share one grid cell.
            if (valueToEntriesDictionary[value].Contains(gridEntry))
                throw new ApplicationException("Key/Value combination already added.");

            valueToEntriesDictionary[value].Add(gridEntry);

            // The count before insertion becomes the new index, so for example the third distinct
            // A key gets index 2, matching the axis length that the rebuild takes from Count.
            if (!keyAToGridIndexDictionary.ContainsKey(keyA))
                keyAToGridIndexDictionary.Add(keyA, keyAToGridIndexDictionary.Count);

            if (!keyBToGridIndexDictionary.ContainsKey(keyB))
                keyBToGridIndexDictionary.Add(keyB, keyBToGridIndexDictionary.Count);

            if (!keyCToGridIndexDictionary.ContainsKey(keyC))
                keyCToGridIndexDictionary.Add(keyC, keyCToGridIndexDictionary.Count);
        }

        /// <summary>
        /// Drops the value and all its entries in one step. Key indexes are left untouched, so
        /// ContainsKeyA/B/C and GetKeysA/B/C still report keys that now have no values, and lookups
        /// on those keys return empty results instead of throwing.
        /// </summary>
        public void Remove(ValueClass value)
        {
            if (!valueToEntriesDictionary.ContainsKey(value))
                throw new KeyNotFoundException("Value not found.");

            valueGridRequiresRebuild = true;
            valueToEntriesDictionary.Remove(value);
        }

        /// <summary>
        /// All three keys are checked first so that the index reads below cannot fail; a key never
        /// added throws KeyNotFoundException, while a known combination with no values yields an
        /// empty list.
        /// </summary>
        public IList<ValueClass> GetValues(KeyClassA keyA, KeyClassB keyB, KeyClassC keyC)
        {
            if (!ContainsKeyA(keyA))
                throw new KeyNotFoundException("Key A not found.");

            if (!ContainsKeyB(keyB))
                throw new KeyNotFoundException("Key B not found.");

            if (!ContainsKeyC(keyC))
                throw new KeyNotFoundException("Key C not found.");

            RebuildValueGridIfRequired();

            int keyAIndex = keyAToGridIndexDictionary[keyA];
            int keyBIndex = keyBToGridIndexDictionary[keyB];
            int keyCIndex = keyCToGridIndexDictionary[keyC];

            // A filled cell comes back as a read-only wrapper over the grid's own list, and an
            // empty cell as a new list. A later rebuild allocates fresh cell lists, so a wrapper
            // obtained earlier keeps showing the cell as of the rebuild it came from.
            if (valueGrid[keyAIndex, keyBIndex, keyCIndex] != null)
                return valueGrid[keyAIndex, keyBIndex, keyCIndex].AsReadOnly();
            else
                return new List<ValueClass>();
        }

        /// <summary>
        /// Gathers the whole A plane by scanning every B and C position. A value appears once per
        /// entry, so a value added under (a, b1, c1) and (a, b2, c1) is returned twice; the result
        /// is a new list owned by the caller.
        /// </summary>
        public IList<ValueClass> GetValuesForKeyA(KeyClassA keyA)
        {
            if (!ContainsKeyA(keyA))
                throw new KeyNotFoundException("Key A not found.");

            RebuildValueGridIfRequired();

            int keyAIndex = keyAToGridIndexDictionary[keyA];
            List<ValueClass> values = new List<ValueClass>();

            for (int indexB = 0; indexB < valueGrid.GetLength(1); indexB++)
                for (int indexC = 0; indexC < valueGrid.GetLength(2); indexC++)
                    if (valueGrid[keyAIndex, indexB, indexC] != null)
                        values.AddRange(valueGrid[keyAIndex, indexB, indexC]);

            return values;
        }

        /// <summary>
        /// Same scan as GetValuesForKeyA with B fixed, walking the A then C positions.
        /// </summary>
        public IList<ValueClass> GetValuesForKeyB(KeyClassB keyB)
        {
            if (!ContainsKeyB(keyB))
                throw new KeyNotFoundException("Key B not found.");

            RebuildValueGridIfRequired();

            int keyBIndex = keyBToGridIndexDictionary[keyB];
            List<ValueClass> values = new List<ValueClass>();

            for (int indexA = 0; indexA < valueGrid.GetLength(0); indexA++)
                for (int indexC = 0; indexC < valueGrid.GetLength(2); indexC++)
                    if (valueGrid[indexA, keyBIndex, indexC] != null)
                        values.AddRange(valueGrid[indexA, keyBIndex, indexC]);

            return values;
        }

        /// <summary>
        /// Fixes C and walks the A-by-B plane, with repeats following the same once-per-entry rule.
        /// </summary>
        public IList<ValueClass> GetValuesForKeyC(KeyClassC keyC)
        {
            if (!ContainsKeyC(keyC))
                throw new KeyNotFoundException("Key C not found.");

            RebuildValueGridIfRequired();

            int keyCIndex = keyCToGridIndexDictionary[keyC];
            List<ValueClass> values = new List<ValueClass>();

            for (int indexA = 0; indexA < valueGrid.GetLength(0); indexA++)
                for (int indexB = 0; indexB < valueGrid.GetLength(1); indexB++)
                    if (valueGrid[indexA, indexB, keyCIndex] != null)
                        values.AddRange(valueGrid[indexA, indexB, keyCIndex]);

            return values;
        }

        /// <summary>
        /// Fixes A and B and walks only the C axis, so the cost is linear in the number of distinct
        /// C keys.
        /// </summary>
        public IList<ValueClass> GetValuesForKeysAB(KeyClassA keyA, KeyClassB keyB)
        {
            if (!ContainsKeyA(keyA))
                throw new KeyNotFoundException("Key A not found.");

            if (!ContainsKeyB(keyB))
                throw new KeyNotFoundException("Key B not found.");

            RebuildValueGridIfRequired();

            int keyAIndex = keyAToGridIndexDictionary[keyA];
            int keyBIndex = keyBToGridIndexDictionary[keyB];
            List<ValueClass> values = new List<ValueClass>();

            for (int indexC = 0; indexC < valueGrid.GetLength(2); indexC++)
                if (valueGrid[keyAIndex, keyBIndex, indexC] != null)
                    values.AddRange(valueGrid[keyAIndex, keyBIndex, indexC]);

            return values;
        }

        public IList<ValueClass> GetValuesForKeysBC(KeyClassB keyB, KeyClassC keyC)
        {
            if (!ContainsKeyB(keyB))
                throw new KeyNotFoundException("Key B not found.");

            if (!ContainsKeyC(keyC))
                throw new KeyNotFoundException("Key C not found.");

            RebuildValueGridIfRequired();

            int keyBIndex = keyBToGridIndexDictionary[keyB];
            int keyCIndex = keyCToGridIndexDictionary[keyC];
            List<ValueClass> values = new List<ValueClass>();

            for (int indexA = 0; indexA < valueGrid.GetLength(0); indexA++)
                if (valueGrid[indexA, keyBIndex, keyCIndex] != null)
                    values.AddRange(valueGrid[indexA, keyBIndex, keyCIndex]);

            return values;
        }

        /// <summary>
        /// Fixes A and C and walks the B axis; like the other lookups, it returns a list the caller
        /// owns.
        /// </summary>
        public IList<ValueClass> GetValuesForKeysAC(KeyClassA keyA, KeyClassC keyC)
        {
            if (!ContainsKeyA(keyA))
                throw new KeyNotFoundException("Key A not found.");

            if (!ContainsKeyC(keyC))
                throw new KeyNotFoundException("Key C not found.");

            RebuildValueGridIfRequired();

            int keyAIndex = keyAToGridIndexDictionary[keyA];
            int keyCIndex = keyCToGridIndexDictionary[keyC];
            List<ValueClass> values = new List<ValueClass>();

            for (int indexB = 0; indexB < valueGrid.GetLength(1); indexB++)
                if (valueGrid[keyAIndex, indexB, keyCIndex] != null)
                    values.AddRange(valueGrid[keyAIndex, indexB, keyCIndex]);

            return values;
        }

        /// <summary>
        /// Lists each distinct value once, straight from the entry store, without touching the
        /// grid.
        /// </summary>
        public IList<ValueClass> GetAllValues()
        {
            return new List<ValueClass>(valueToEntriesDictionary.Keys);
        }

        public bool ContainsKeyA(KeyClassA keyA)
        {
            return keyAToGridIndexDictionary.ContainsKey(keyA);
        }

        public bool ContainsKeyB(KeyClassB keyB)
        {
            return keyBToGridIndexDictionary.ContainsKey(keyB);
        }

        public bool ContainsKeyC(KeyClassC keyC)
        {
            return keyCToGridIndexDictionary.ContainsKey(keyC);
        }

        /// <summary>
        /// Returns a read-only view over the live entry list, so entries added later for this value
        /// show through it.
        /// </summary>
        public IList<Entry<KeyClassA, KeyClassB, KeyClassC>> GetEntries(ValueClass value)
        {
            if (!valueToEntriesDictionary.ContainsKey(value))
                throw new KeyNotFoundException("Value not found.");

            return valueToEntriesDictionary[value].AsReadOnly();
        }

        public IList<KeyClassA> GetKeysA()
        {
            return new List<KeyClassA>(keyAToGridIndexDictionary.Keys);
        }

        public IList<KeyClassB> GetKeysB()
        {
            return new List<KeyClassB>(keyBToGridIndexDictionary.Keys);
        }

        public IList<KeyClassC> GetKeysC()
        {
            return new List<KeyClassC>(keyCToGridIndexDictionary.Keys);
        }

        /// <summary>
        /// Rebuilds from scratch: sizes each axis from the current key count, then places each
        /// value once per entry. Lists are created only for occupied cells, which is why every
        /// reader checks for null; the cost is proportional to the grid size plus the entry count.
        /// </summary>
        private void RebuildValueGridIfRequired()
        {
            if (!valueGridRequiresRebuild)
                return;

            valueGrid = new List<ValueClass>[keyAToGridIndexDictionary.Count, keyBToGridIndexDictionary.Count, keyCToGridIndexDictionary.Count];

            foreach (ValueClass value in valueToEntriesDictionary.Keys)
            {
                foreach(Entry<KeyClassA,KeyClassB,KeyClassC> entry in valueToEntriesDictionary[value])
                {
                    int keyAIndex = keyAToGridIndexDictionary[entry.KeyA];
                    int keyBIndex = keyBToGridIndexDictionary[entry.KeyB];
                    int keyCIndex = keyCToGridIndexDictionary[entry.KeyC];

                    if (valueGrid[keyAIndex, keyBIndex, keyCIndex] == null)
                        valueGrid[keyAIndex, keyBIndex, keyCIndex] = new List<ValueClass>();

                    valueGrid[keyAIndex, keyBIndex, keyCIndex].Add(value);
                }
            }

            valueGridRequiresRebuild = false;
        }
    }
}
