using Daldarix.Common.DataModel.Base;

namespace Daldarix.Common.Base.ExtensionMethods
{
    public static class ObservableEnumerableExtensions
    {
        /// <summary>
        /// Removes every item but the last one added; an empty collection stays empty.
        /// </summary>
        public static void KeepOnlyLast<T>(this IObservableEnumerable<T> items)
        {
            while (items.Count > 1)
            {
                items.RemoveAt(0);
            }
        }
    }
}
