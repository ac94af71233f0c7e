using System;
using System.Collections.Generic;

namespace Daldarix.Common.Base.Collections
{
    /// <summary>
    ///     This class is used to look up a value associated with 2 keys. The keys automatically group themselves in a grid so that
    ///     it is quick to get all the values associated with both keysor a single key. This is a one-way lookup with no reverse
    ///     lookup (from value
    ///     to key) provided.
    ///     This is a more general-purpose class of IntersectionTable.
    /// </summary>
    /// <typeparam name="KeyClassA"> Data type for the first key. </typeparam>
    /// <typeparam name="KeyClassB"> Data type for the second key. </typeparam>
    /// <typeparam name="ValueClass"> Data type of the value stored in each intersection. </typeparam>
    /// <remarks>
    ///     If a value with the same hashcode is added in multiple IntersectionTables, there is an issue that either value
    ///     will come back when retriveing. In that case, you should also pass in a unique ID to uniqely identify the objects.
    /// </remarks>
    public class IntersectionTableTwoKey<KeyClassA, KeyClassB, ValueClass>
    {
        /// <summary>
        ///     Entry to hold combined keys
        /// </summary>
        /// <typeparam name="ClassA"></typeparam>
        /// <typeparam name="ClassB"></typeparam>
        public class Entry<ClassA, ClassB>
        {
            /// <summary>
            ///     Entry to hold combined keys
            /// </summary>
            internal Entry()
            {
            }

            /// <summary>
            /// KeyA and KeyB are settable, so changing them while the entry sits in the table
            /// changes its hash and equality and the lookup lists will no longer find it.
            /// </summary>
            public ClassA KeyA { get; set; }
            public ClassB KeyB { get; set; }

            public override bool Equals(object obj)
            {
                var castObj = obj as Entry<ClassA, ClassB>;
                if(castObj == null)
                {
                    return false;
                }

                // Equality calls KeyA.Equals directly, so a null KeyA throws a
                // NullReferenceException here rather than comparing as unequal.
                if(!KeyA.Equals(castObj.KeyA))
                {
                    return false;
                }
                else if(!KeyB.Equals(castObj.KeyB))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            public override int GetHashCode()
            {
                // Hash mixes both keys so that (a, b) and (b, a) usually differ; for example,
                // hashes 3 and 5 give 3 + 17 * 5 = 88, while swapping them gives 5 + 17 * 3 = 56.
                // A null key throws here.
                return KeyA.GetHashCode() + 17 * KeyB.GetHashCode();
            }
        }

        /// <summary>
        ///     Table ot store valuesGrid.
        /// </summary>
        private List<ValueClass>[,] valueGrid;

        /// <summary>
        ///     Internal flag to state whether valueGrid need to be rebuilt, used when an item is added or removed.
        /// </summary>
        private bool valueGridRequiresRebuild = true;

        /// <summary>
        ///     Dictionary to store information of valueGrid.
        /// </summary>
        private readonly Dictionary<KeyClassA, int> keyAToGridIndexDictionary;

        /// <summary>
        ///     Dictionary to store information of valueGrid.
        /// </summary>
        private readonly Dictionary<KeyClassB, int> keyBToGridIndexDictionary;

        /// <summary>
        ///     Dictionary to store information of valueGrid.
        /// </summary>
        private readonly Dictionary<ValueClass, List<Entry<KeyClassA, KeyClassB>>> valueToEntriesDictionary;

        /// <summary>
        ///     Checks whether specified values exists or not.
        /// </summary>
        /// <param name="keyA">Key A</param>
        /// <param name="keyB">Key B</param>
        /// <param name="value">Value to check</param>
        /// <returns>true/false</returns>
        public bool Contains(KeyClassA keyA, KeyClassB keyB, ValueClass value)
        {
            // Value lookup goes through the value's own hash and equality, so two equal values
            // added under different keys share one entry list.
            if(!valueToEntriesDictionary.ContainsKey(value))
            {
                return false;
            }
            var entry = new Entry<KeyClassA, KeyClassB>
            {
                KeyA = keyA,
                KeyB = keyB
            };
            // Entry.Equals compares both keys, so a freshly built entry matches the stored one
            // without needing the same instance.
            return valueToEntriesDictionary[value].Contains(entry);
        }

        /// <summary>
        ///     Creates a blank IntersectionTable with no keys. To access both keys, you'll need use GetValues(Key A, Key B) where
        ///     Key A is one possible KeyClassA and Key B is one possible KeyClassB.
        /// </summary>
        public IntersectionTableTwoKey()
        {
            keyAToGridIndexDictionary = new Dictionary<KeyClassA, int>();
            keyBToGridIndexDictionary = new Dictionary<KeyClassB, int>();
            valueToEntriesDictionary = new Dictionary<ValueClass, List<Entry<KeyClassA, KeyClassB>>>();
        }

        /// <summary>
        ///     Adds a value to the table using the pass in keys
        /// </summary>
        /// <param name="keyA">Hashable unique Key Class A</param>
        /// <param name="keyB">Hashable unique Key Class B</param>
        /// <param name="value">Object to be stored in the intersection of KeyA and KeyB</param>
        public void Add(KeyClassA keyA, KeyClassB keyB, ValueClass value)
        {
            // Any structural change marks the grid stale; the grid is rebuilt lazily on the next
            // read instead of being patched here.
            valueGridRequiresRebuild = true;

            // Add new values 
            if(!valueToEntriesDictionary.ContainsKey(value))
            {
                valueToEntriesDictionary.Add(value, new List<Entry<KeyClassA, KeyClassB>>());
            }
            var entry = new Entry<KeyClassA, KeyClassB>
            {
                KeyA = keyA,
                KeyB = keyB
            };
            // The same value under the same key pair is rejected, but the same value under a
            // different pair is allowed and adds a second entry.
            if(valueToEntriesDictionary[value].Contains(entry))
            {
                // The throw happens after the value's entry list may already have been created, so
                // a first-time value that throws is never reached; only repeat adds fail, leaving
                // the state unchanged.
                throw new ApplicationException("Key/Value combination already added.");
            }
            valueToEntriesDictionary[value].Add(entry);

            // Add new Keys if required
            if(!keyAToGridIndexDictionary.ContainsKey(keyA))
            {
                // Grid indexes are handed out densely in order of first appearance; the first new
                // key A gets 0, the next gets 1, and so on, so Count is always the next free row.
                keyAToGridIndexDictionary.Add(keyA, keyAToGridIndexDictionary.Count);
            }
            if(!keyBToGridIndexDictionary.ContainsKey(keyB))
            {
                keyBToGridIndexDictionary.Add(keyB, keyBToGridIndexDictionary.Count);
            }
        }

        /// <summary>
        ///     Removes the value from the lookup table.
        /// </summary>
        /// <param name="value">Value to remove.</param>
        public void Remove(ValueClass value)
        {
            if(!valueToEntriesDictionary.ContainsKey(value))
            {
                throw new KeyNotFoundException("Value not found.");
            }

            valueGridRequiresRebuild = true;
            // Only the value's entries are dropped; its keys keep their grid indexes, so
            // ContainsKeyA and ContainsKeyB still report them and GetValues returns an empty list
            // for them.
            valueToEntriesDictionary.Remove(value);
        }

        /// <summary>
        ///     Get all valuesGrid from the lookup table for the specified keys. If no valuesGrid exist for the keys, returns a
        ///     blank
        ///     list.
        /// </summary>
        /// <param name="keyA">The hashable unique Key Class A</param>
        /// <param name="keyB">The hashable unique Key Class B</param>
        /// <returns>Read only list</returns>
        /// <exception cref="KeyNotFoundException">Thrown if either key is not defined.</exception>
        public IList<ValueClass> GetValues(KeyClassA keyA, KeyClassB keyB)
        {
            if(!ContainsKeyA(keyA))
            {
                throw new KeyNotFoundException("Key A not found.");
            }

            if(!ContainsKeyB(keyB))
            {
                throw new KeyNotFoundException("Key B not found.");
            }

            // The rebuild must happen before indexing, because a key added since the last rebuild
            // has an index beyond the bounds of the old grid.
            RebuildValueGridIfRequired();
            var gridRowIndex = keyAToGridIndexDictionary[keyA];
            var gridColumnIndex = keyBToGridIndexDictionary[keyB];

            var intersectionValues = valueGrid[gridRowIndex, gridColumnIndex];
            if(intersectionValues != null)
            {
                // The returned wrapper is read-only but live, so it shows later changes only until
                // the next rebuild swaps in a new grid.
                return intersectionValues.AsReadOnly();
            }

            // Empty Set
            return new List<ValueClass>();
        }

        /// <summary>
        ///     Get all valuesGrid related to the given key A
        /// </summary>
        /// <param name="keyA">Key A</param>
        /// <returns>Read only list</returns>
        public IList<ValueClass> GetValuesForKeyA(KeyClassA keyA)
        {
            if(!ContainsKeyA(keyA))
            {
                throw new KeyNotFoundException("Key A not found.");
            }

            RebuildValueGridIfRequired();
            var gridRowIndex = keyAToGridIndexDictionary[keyA];

            var values = new List<ValueClass>();
            // Dimension 1 is the key B axis, so this walks across every column in the row of key
            // A.
            for(var i = 0; i < valueGrid.GetLength(1); i++)
            {
                if(valueGrid[gridRowIndex, i] != null)
                {
                    values.AddRange(valueGrid[gridRowIndex, i]);
                }
            }

            // A value stored under the same key A with several key B values appears here once per
            // pair.
            return values;
        }

        /// <summary>
        ///     Get all valuesGrid related tothe given key B.
        /// </summary>
        /// <param name="keyB">Key B</param>
        /// <returns>Read only list</returns>
        public IList<ValueClass> GetValuesForKeyB(KeyClassB keyB)
        {
            if(!ContainsKeyB(keyB))
            {
                throw new KeyNotFoundException("Key B not found.");
            }

            RebuildValueGridIfRequired();

            var gridColIndex = keyBToGridIndexDictionary[keyB];

            var values = new List<ValueClass>();
            // Dimension 0 is the key A axis, so this walks down every row in the column of key B.
            for(var i = 0; i < valueGrid.GetLength(0); i++)
            {
                if(valueGrid[i, gridColIndex] != null)
                {
                    values.AddRange(valueGrid[i, gridColIndex]);
                }
            }

            return values;
        }

        /// <summary>
        ///     Get all valuesGrid in the table
        /// </summary>
        /// <returns>Read Only List</returns>
        /// <remarks>
        ///     One way of iterating all intersections
        ///     foreach (KeyClassA KeyA in GetKeysA())
        ///     foreach (KeyClassB KeyB in GetKeysB())
        ///     GetValues(KeyA, KeyB)
        /// </remarks>
        public IList<ValueClass> GetAllValues()
        {
            // Each distinct value is listed once, even when it is stored under several key pairs.
            return new List<ValueClass>(valueToEntriesDictionary.Keys);
        }

        /// <summary>
        ///     Check if Keys exist in datastructure or not
        /// </summary>
        /// <param name="keyA"></param>
        /// <returns></returns>
        public bool ContainsKeyA(KeyClassA keyA)
        {
            return keyAToGridIndexDictionary.ContainsKey(keyA);
        }

        /// <summary>
        ///     Check if Keys exist in datastructure or not
        /// </summary>
        /// <param name="keyB"></param>
        /// <returns></returns>
        public bool ContainsKeyB(KeyClassB keyB)
        {
            return keyBToGridIndexDictionary.ContainsKey(keyB);
        }

        /// <summary>
        ///     For a given value returns all key A/ key b value indexes that hold it
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public IList<Entry<KeyClassA, KeyClassB>> GetEntries(ValueClass value)
        {
            if(!valueToEntriesDictionary.ContainsKey(value))
            {
                throw new KeyNotFoundException("Value not found.");
            }

            return valueToEntriesDictionary[value].AsReadOnly();
        }

        /// <summary>
        ///     Get all Key A needed to iterate the table.
        /// </summary>
        /// <returns>Key a collections.</returns>
        public IList<KeyClassA> GetKeysA()
        {
            return new List<KeyClassA>(keyAToGridIndexDictionary.Keys);
        }

        /// <summary>
        ///     Get all Key B needed to iterate the table.
        /// </summary>
        /// <returns>Key B collection.</returns>
        public IList<KeyClassB> GetKeysB()
        {
            return new List<KeyClassB>(keyBToGridIndexDictionary.Keys);
        }

        /// <summary>
        ///     Rebuilds the table if table datastucture is out of date.
        /// </summary>
        private void RebuildValueGridIfRequired()
        {
            if(!valueGridRequiresRebuild)
            {
                return;
            }

            // The grid is sized from the key dictionaries, which never shrink, so rows and columns
            // of removed values stay allocated.
            valueGrid = new List<ValueClass>[keyAToGridIndexDictionary.Count, keyBToGridIndexDictionary.Count];

            foreach(var value in valueToEntriesDictionary.Keys)
            {
                foreach(var entry in valueToEntriesDictionary[value])
                {
                    var gridRowIndex = keyAToGridIndexDictionary[entry.KeyA];
                    var gridColumnIndex = keyBToGridIndexDictionary[entry.KeyB];

                    if(valueGrid[gridRowIndex, gridColumnIndex] == null)
                    {
                        valueGrid[gridRowIndex, gridColumnIndex] = new List<ValueClass>();
                    }

                    valueGrid[gridRowIndex, gridColumnIndex].Add(value);
                }
            }
            // The flag is cleared only after the whole grid is filled; if a key lookup throws
            // partway, the next read tries again.
            valueGridRequiresRebuild = false;
        }
    }
}
