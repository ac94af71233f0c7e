using System.Linq;

namespace Daldarix.Presentation.BasicControls.ListView
{
    /// <summary>
    /// Accepts an item when every filter accepts it; null filters are skipped, so no filters
    /// accept everything.
    /// </summary>
    public class MultiAndFilter : MultiFilter
    {
        protected override bool Accepts(object item)
        {
            return Filters.All(filter => filter == null || filter(item));
        }
    }
}
