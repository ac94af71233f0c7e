using System;
using System.Collections.Generic;

namespace Daldarix.Common.Base.Types.Interfaces
{
    /// <summary>
    ///  A generic Dictionary.Ordered (To allow forward/reverse
    /// ordered traversal of the 1:1 relationship between
    /// ordered key/value pairs in a dictionary) interface.
    ///
    /// Ordered traversal can be expressed in terms of the appropriate
    /// IComparable interface for the KeyType.  It still relies on the
    /// caller to double check and make sure the sequenced values
    /// are one-to-one between key and value half of the dictionary.
    /// Two interfaces are exposed to allow get/set for bidirectional
    /// sequencing.  This given interface is terminated by the
    /// traditional dictionary interface.
    /// </summary>
    /// <typeparam name="KeyType"></typeparam>
    /// <typeparam name="ValueType"></typeparam>
    public interface IComparableKeyDictionary<KeyType, ValueType> : IDictionary<KeyType, ValueType>
        where KeyType : IComparable
    {
        /// <summary>
        /// Key value of the minimum internal key in the dictionary.
        /// </summary>
        KeyType MinKeyValue { get; }

        /// <summary>
        /// Key value of the maximum internal key in the dictionary.
        /// </summary>
        KeyType MaxKeyValue { get; }

        /// <summary>
        /// Given a known valid key, find the sequential preceding key in an ordered dictionary of keys.
        /// Return MinKeyValue when the prior value doesn't exist.
        /// </summary>
        /// <param name="basisKey"></param>
        /// <returns></returns>
        KeyType GetPreviousKey(KeyType basisKey);

        /// <summary>
        /// Given a known valid key, find the sequential following key in an ordered dictionary of keys.
        /// Return MaxKeyValue when the next value doesn't exist.
        /// </summary>
        /// <param name="basisKey"></param>
        /// <returns></returns>
        KeyType GetNextKey(KeyType basisKey);
    }

    /// <summary>
    /// A dictionary interface with an accessible ReverseDictionary
    /// that maps values back to their keys.
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public interface IDoubleDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Keeps one entry per value, so two keys that share a value cannot both be mapped in
        /// reverse.
        /// </summary>
        IDictionary<TValue, TKey> ReverseDictionary { get; }
    }
}
