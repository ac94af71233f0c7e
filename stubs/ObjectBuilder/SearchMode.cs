// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: how far a locator or service lookup searches.
namespace Microsoft.Practices.ObjectBuilder
{
    public enum SearchMode
    {
        /// <summary>
        /// Search this container, then its parents.
        /// </summary>
        Up,

        /// <summary>
        /// Search this container only.
        /// </summary>
        Local
    }
}
