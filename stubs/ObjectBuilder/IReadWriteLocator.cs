// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: the locator that holds built objects by key.
namespace Microsoft.Practices.ObjectBuilder
{
    public interface IReadWriteLocator
    {
        IReadWriteLocator ParentLocator { get; }

        bool Contains(object key, SearchMode options);

        /// <summary>
        /// Searches this locator, then its parents; null when the key is not found.
        /// </summary>
        object Get(object key);

        void Add(object key, object value);
    }
}
