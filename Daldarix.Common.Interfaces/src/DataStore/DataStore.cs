using System;
using System.Collections.Generic;

namespace Daldarix.Common.Interfaces.DataStore
{
    /// <summary>
    /// Store for a single value; UpdateValue raises ItemUpdated and Flush raises ItemFlushed.
    /// </summary>
    public interface IDataStore<TValue>
    {
        /// <summary>
        /// this event is triggerd when the value is set
        /// </summary>
        event EventHandler ItemUpdated;

        /// <summary>
        /// this event is triggerd when the value is flushed
        /// </summary>
        event EventHandler ItemFlushed;

        #region methods

        /// <summary>
        /// Gets the value in this store
        /// </summary>
        /// <returns></returns>
        TValue GetValue();

        /// <summary>Update the value in the cache.
        /// </summary>
        /// <param name="value"></param>
        void UpdateValue(TValue value);

        /// <summary>
        /// Drops the stored value and raises ItemFlushed.
        /// </summary>
        void Flush();

        #endregion methods
    }
    
    
    /// <summary>
    /// Keyed store; the events carry the key that was affected.
    /// </summary>
    public interface IDataStore<TKey, TValue>
    {
        /// <summary>
        /// this event is triggerd when the value is set
        /// </summary>
        event EventHandler<DataStoreEventArgs<TKey>> ItemUpdated;

        /// <summary>
        /// this event is triggerd when the value is flushed
        /// </summary>
        event EventHandler<DataStoreEventArgs<TKey>> ItemFlushed;

        #region methods

        /// <summary>
        /// Can this key be stored in the store
        /// </summary>
        /// <param name="key"></param>
        /// <returns>true if the store can use this key</returns>
        bool CanStore(TKey key);

        /// <summary>
        /// Determines whether this store has the specified key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        bool ContainsKey(TKey key);

        /// <summary>
        /// Gets the value of the key in this store
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        TValue GetValue(TKey key);


        /// <summary>
        /// Update the key of the store
        /// </summary>
        /// <param name="source">source key of the store</param>
        /// <param name="target">target key of the store</param>
        void UpdateKey(TKey source, TKey target);


        /// <summary>Update the value of the key in the cache.
        /// </summary>
        /// <param name="key">key of the store</param>
        /// <param name="value">new value of the key in the store</param>
        void UpdateValue(TKey key, TValue value);


        /// <summary>
        /// flush a key from the store
        /// </summary>
        /// <param name="key">key of the store to flush</param>
        void Flush(TKey key);


        /// <summary>
        /// Removes every key; each one is reported through ItemFlushed.
        /// </summary>
        void FlushAll();

        /// <summary>
        /// Flush all items from the store except the given list of keys.
        /// </summary>
        /// <param name="keys">keys to keep</param>
        void FlushAllExcept(IEnumerable<TKey> keys);

        #endregion methods
    }

    /// <summary>
    /// Store backed by a directory; GetPathToItem maps a key to its file under DirectoryPath.
    /// </summary>
    public interface IDirectoryBasedDataStore<TKey, TValue> : IDataStore<TKey, TValue>
    {
        /// <summary>
        /// Returned as a mutable list, so callers can change it in place.
        /// </summary>
        List<string> ExceptionalPathList { get; }

        string DirectoryPath { get; }

        string GetPathToItem(TKey key);
    }

    /// <summary>
    /// Single-value store backed by the file at FilePath.
    /// </summary>
    public interface IFileBasedDataStore<TValue> : IDataStore<TValue>
    {
        string FilePath { get; }
    }
}
