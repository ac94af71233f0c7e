using System.IO;

namespace Daldarix.QueueServer.Common.Interfaces
{
    /// <summary>
    /// This interface defines the contract that allows for scalable, durable and available
    /// storage for an application via one of several provider implementations.
    /// </summary>
    internal interface IStorageProvider
    {
        /// <summary>
        /// Storages the path's contents inside of a Storage provider and returns the key used 
        /// to retrieve it via <see cref="RetrieveAsStream(string)"/>
        /// </summary>
        /// <param name="path">The path to the content to be stored.</param>
        /// <returns>A key (or path) that represents the populated storage item</returns>
        string Store(string path);

        /// <summary>
        /// Storages the provided <paramref name="fileContents"/> inside of a Storage provider and returns the 
        /// key (or pathway) used to retrieve it via <see cref="RetrieveAsStream(string)"/>
        /// </summary>
        /// <param name="fileContents">The contents to stored.</param>
        /// <returns>A key (or path) that represents the populated storage item</returns>
        string Store(byte[] fileContents);

        /// <summary>
        /// Retrieves a <see cref="Stream"/> from the storage provider.
        /// </summary>
        /// <param name="key">The Uri (or key) that represents a stored item in the storage provider.</param>
        /// <returns>A stream that represents the requested item or null if the specified element does not exist.</returns>
        Stream RetrieveAsStream(string key);

        /// <summary>
        /// Retrieves a byte[] from the storage provider.
        /// </summary>
        /// <param name="key">The Uri (or key) that represents a stored item in the storage provider.</param>
        /// <returns>A byte[] that represents the requested item or null if the specified element does not exist.</returns>
        byte[] RetrieveAsBytes(string key);

        /// <summary>
        /// Retrieves the path to the specified item in the storage provider.
        /// </summary>
        /// <param name="key">The key (or Uri) to the item in question.</param>
        /// <returns>The Path (or http Url/"HATEOAS path") to the item in the storage provider.</returns>
        string GetPath(string key);

        /// <summary>
        /// Determines if the specified storage key actually exists in the underlying storage provider.
        /// </summary>
        /// <param name="key">The key to the item in question.</param>
        /// <returns>a boolean representing if the item exists or does not exist.</returns>
        bool Exists(string key);
    }
}
