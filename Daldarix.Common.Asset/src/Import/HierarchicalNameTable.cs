/*
 * Maps hierarchical names to values, and reads through the indexer fall back along the name's
 * ancestors and then to RootObject when no entry matches. The backing Dictionary holds only
 * entries that were stored explicitly. ContainsKey, TryGetValue, Keys, Values, Count and
 * enumeration see just those entries, so the fallback shows up only through the two indexer
 * getters. Writes and removals go straight to the dictionary with its usual duplicate-key rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.Common.Asset.Import
{
  [Serializable]
  public class HierarchicalNameTable<T> : IDictionary<HierarchicalName, T>
  {

    public HierarchicalNameTable()
    {
      _nameToObjectDictionary = new Dictionary<HierarchicalName, T>();
    }

    /// <summary>
    /// Reading never throws for a missing key: it returns the nearest stored ancestor's value, or
    /// RootObject, which is default(T) until set. Setting stores under the exact key and replaces
    /// any existing value.
    /// </summary>
    public T this[HierarchicalName key]
    {
      get { return GetValueHierarchically(key); }
      set { _nameToObjectDictionary[key] = value; }
    }

    public T RootObject
    {
      get { return _rootObject; }
      set { _rootObject = value; }
    }

    public IEnumerator<KeyValuePair<HierarchicalName, T>> GetEnumerator()
    {
      return _nameToObjectDictionary.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public void Add(HierarchicalName key, T value)
    {
      _nameToObjectDictionary.Add(key, value);
    }

    public bool ContainsKey(HierarchicalName key)
    {
      return _nameToObjectDictionary.ContainsKey(key);
    }

    public ICollection<HierarchicalName> Keys
    {
      get { return _nameToObjectDictionary.Keys; }
    }

    public bool Remove(HierarchicalName key)
    {
      return _nameToObjectDictionary.Remove(key);
    }

    public bool TryGetValue(HierarchicalName key, out T value)
    {
      return _nameToObjectDictionary.TryGetValue(key, out value);
    }

    public ICollection<T> Values
    {
      get { return _nameToObjectDictionary.Values; }
    }

    /// <summary>
    /// Tries the exact key first, then recurses on a popped Clone while Depth is above 1, so the
    /// caller's key itself is never popped. For a three-level name with nothing stored, it tries
    /// the name, then each popped clone, and returns RootObject once Depth is no longer above 1.
    /// </summary>
    private T GetValueHierarchically(HierarchicalName key)
    {
      if (_nameToObjectDictionary.ContainsKey(key))
        return _nameToObjectDictionary[key];
      if (key.Depth > 1)
      {
        HierarchicalName tempKey = key.Clone();
        tempKey.Pop();
        return GetValueHierarchically(tempKey);
      }
      return _rootObject;
    }
    /// <summary>
    /// Explicit interface indexer with the same fallback reads, so callers holding an IDictionary
    /// also get ancestor values.
    /// </summary>
    T IDictionary<HierarchicalName, T>.this[HierarchicalName key]
    {
      get { return GetValueHierarchically(key); }
      set { _nameToObjectDictionary[key] = value; }
    }

    public void Add(KeyValuePair<HierarchicalName, T> item)
    {
      _nameToObjectDictionary.Add(item.Key, item.Value);
    }

    public void Clear()
    {
      _nameToObjectDictionary.Clear();
    }

    public bool Contains(KeyValuePair<HierarchicalName, T> item)
    {
      if (!_nameToObjectDictionary.ContainsKey(item.Key))
        return false;
      return _nameToObjectDictionary[item.Key].Equals(item.Value);
    }

    public void CopyTo(KeyValuePair<HierarchicalName, T>[] array, int arrayIndex)
    {
      foreach (HierarchicalName hierarchicalName in _nameToObjectDictionary.Keys)
      {
        array[arrayIndex++] = new KeyValuePair<HierarchicalName, T>(hierarchicalName, _nameToObjectDictionary[hierarchicalName]);
      }
    }

    public int Count
    {
      get { return _nameToObjectDictionary.Count; }
    }

    public bool IsReadOnly
    {
      get { return false; }
    }

    /// <summary>
    /// Removes only when the exact key is present and its stored value Equals the given one; an
    /// inherited fallback value never matches.
    /// </summary>
    public bool Remove(KeyValuePair<HierarchicalName, T> item)
    {
      if (!_nameToObjectDictionary.ContainsKey(item.Key))
        return false;
      if (!_nameToObjectDictionary[item.Key].Equals(item.Value))
        return false;
      _nameToObjectDictionary.Remove(item.Key);
      return true;
    }

    private readonly Dictionary<HierarchicalName, T> _nameToObjectDictionary;
    private T _rootObject;
  }
}
